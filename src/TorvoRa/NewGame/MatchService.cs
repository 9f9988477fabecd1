using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Runs the match clock and ends the match: the enemy altar destroyed is a win, the player base
    /// destroyed plays the defeat cutscene and then shows the loss, and the clock running out ends
    /// it with no winner. Waves, income, growth, the AI, outpost capture and battle ambience all
    /// stop while IsRunning is false.
    /// </summary>
    public sealed class MatchService : MonoBehaviour
    {
        [SerializeField, Min(1f)] private float matchDurationSeconds = 600f;
        [SerializeField] private CoreStructure playerBase;
        [SerializeField] private CoreStructure enemyAltar;
        [SerializeField] private DefeatHandCutscene defeatCutscene;
        [SerializeField] private GameObject resultRoot;
        [SerializeField] private TMP_Text resultText;

        public bool IsRunning { get; private set; }
        public float ElapsedSeconds { get; private set; }
        public float RemainingSeconds => Mathf.Max(0f, matchDurationSeconds - ElapsedSeconds);
        public CoreStructure PlayerBase => playerBase;
        public CoreStructure EnemyAltar => enemyAltar;

        /// <summary>
        /// Carries the remaining seconds, every frame while the match runs.
        /// </summary>
        public event Action<float> TimeChanged;

        private void Awake()
        {
            if (resultRoot != null)
            {
                resultRoot.SetActive(false);
            }
        }

        /// <summary>
        /// The cores initialise their entities in Awake, so they can be watched from here. The
        /// bootstrap readies the game context in Awake, before any Start, so the clock starts now
        /// in a game scene; once stopped, the match never runs again.
        /// </summary>
        private void Start()
        {
            if (playerBase != null)
            {
                playerBase.Entity.Died += OnPlayerBaseDied;
            }

            if (enemyAltar != null)
            {
                enemyAltar.Entity.Died += OnEnemyAltarDied;
            }

            IsRunning = GameContext.IsReady;
        }

        private void Update()
        {
            if (!IsRunning)
            {
                return;
            }

            ElapsedSeconds = Mathf.Min(matchDurationSeconds, ElapsedSeconds + Time.deltaTime);
            TimeChanged?.Invoke(RemainingSeconds);
            if (RemainingSeconds <= 0f)
            {
                Finish("ВРЕМЯ ВЫШЛО");
            }
        }

        private void OnEnemyAltarDied(CombatEntity entity)
        {
            Finish("ПОБЕДА");
        }

        private void OnPlayerBaseDied(CombatEntity entity)
        {
            if (!IsRunning)
            {
                return;
            }

            // The result waits for the cutscene, but the match stops at once.
            IsRunning = false;
            StartCoroutine(DefeatRoutine());
        }

        /// <summary>
        /// The cutscene freezes time and pauses gameplay audio and restores neither; the main menu
        /// resets both when the player leaves.
        /// </summary>
        private IEnumerator DefeatRoutine()
        {
            if (defeatCutscene != null)
            {
                yield return defeatCutscene.Play(playerBase);
            }

            ShowResult("ПОРАЖЕНИЕ");
        }

        /// <summary>
        /// Only the first ending counts; a core dying after the clock ran out changes nothing.
        /// </summary>
        private void Finish(string result)
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            ShowResult(result);
        }

        private void ShowResult(string result)
        {
            if (resultText != null)
            {
                resultText.text = result;
            }

            if (resultRoot != null)
            {
                resultRoot.SetActive(true);
            }
        }

        private void OnDestroy()
        {
            if (playerBase != null)
            {
                playerBase.Entity.Died -= OnPlayerBaseDied;
            }

            if (enemyAltar != null)
            {
                enemyAltar.Entity.Died -= OnEnemyAltarDied;
            }
        }
    }
}
