/*
 * Main menu controller. Start, run as a coroutine, resets time scale and audio pause, then finds
 * or creates an audio service and a library. It waits one frame and starts the menu music, or logs
 * a warning if none is set. The public methods start the game scene, open settings, switch between
 * easy and hard enemy difficulty, and quit. Most of them play a click through a library resolved
 * on demand.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// An execution order of 100 runs this script's Start after scripts with lower order values.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class MainMenuController : MonoBehaviour
    {
        [SerializeField] private string gameSceneName = "Map-Game";
        [SerializeField] private AudioSettingsPanel settingsPanel;
        [SerializeField] private GameAudioService audioService;
        [SerializeField] private GameAudioLibrary audioLibrary;
        [SerializeField] private TMP_Text difficultyText;

        private IEnumerator Start()
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;

            // The audio service is looked up in order: serialized field, this object, the first in
            // the scene, the static active instance, and finally a new component added here. This
            // guarantees a non-null service below.
            if (audioService == null)
            {
                audioService = GetComponent<GameAudioService>();
            }

            if (audioService == null)
            {
                audioService = FindFirstObjectByType<GameAudioService>();
            }

            if (audioService == null)
            {
                audioService = GameAudioService.Active;
            }

            if (audioService == null)
            {
                audioService = gameObject.AddComponent<GameAudioService>();
            }

            audioService.Initialize();
            audioService.SetGameplayPaused(false);

            // The library comes from the field, then the service, then a Resources asset named
            // "GameAudioLibrary".
            if (audioLibrary is null)
            {
                audioLibrary = audioService.Library;
            }

            if (audioLibrary is null)
            {
                audioLibrary = Resources.Load<GameAudioLibrary>("GameAudioLibrary");
            }

            RefreshDifficultyText();
            // Music starts one frame later, after other objects' Start methods have run.
            yield return null;

            // The resolved library is preferred, with the service's library as a second source.
            AudioClip menuMusic = audioLibrary != null
                ? audioLibrary.MainMenuMusic
                : audioService.Library != null ? audioService.Library.MainMenuMusic : null;

            if (menuMusic != null)
            {
                audioService.PlayMusic(menuMusic, true, 0.82f);
            }
            else
            {
                Debug.LogWarning("[TorvoRa New] Main menu music is not assigned. Run the latest repair command.", this);
            }
        }

        public void StartGame()
        {
            audioService?.PlayUi(ResolveLibrary()?.UiClick, 1f);
            audioService?.StopMusic();
            // The time scale is reset before loading, so the game scene does not start frozen or
            // sped up.
            Time.timeScale = 1f;
            SceneManager.LoadScene(gameSceneName);
        }

        public void OpenSettings()
        {
            audioService?.PlayUi(ResolveLibrary()?.UiClick, 1f);
            settingsPanel?.Open();
        }

        public void ToggleDifficulty()
        {
            // Any value other than Easy, including Hard, becomes Easy; only Easy becomes Hard.
            EnemyDifficultyPreference.Current = EnemyDifficultyPreference.Current == EnemyDifficulty.Easy
                ? EnemyDifficulty.Hard
                : EnemyDifficulty.Easy;
            audioService?.PlayUi(ResolveLibrary()?.UiClick, 1f);
            RefreshDifficultyText();
        }

        /// <summary>
        /// Unlike ToggleDifficulty, the direct setters play no click sound.
        /// </summary>
        public void SetEasyDifficulty()
        {
            EnemyDifficultyPreference.Current = EnemyDifficulty.Easy;
            RefreshDifficultyText();
        }

        public void SetHardDifficulty()
        {
            EnemyDifficultyPreference.Current = EnemyDifficulty.Hard;
            RefreshDifficultyText();
        }

        public void QuitGame()
        {
            audioService?.PlayUi(ResolveLibrary()?.UiClick, 1f);
            Application.Quit();
        }

        private void RefreshDifficultyText()
        {
            if (difficultyText != null)
            {
                difficultyText.text = "СЛОЖНОСТЬ ВРАГА: " + EnemyDifficultyPreference.GetDisplayName(
                    EnemyDifficultyPreference.Current);
            }
        }

        /// <summary>
        /// Lazily resolves the library with the same fallbacks as Start and caches the result. It
        /// may return null, in which case the callers pass a null clip.
        /// </summary>
        private GameAudioLibrary ResolveLibrary()
        {
            if (audioLibrary is null)
            {
                audioLibrary = audioService != null ? audioService.Library : null;
            }

            if (audioLibrary is null)
            {
                audioLibrary = Resources.Load<GameAudioLibrary>("GameAudioLibrary");
            }

            return audioLibrary;
        }
    }
}
