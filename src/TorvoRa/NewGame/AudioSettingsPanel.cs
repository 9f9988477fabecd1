/*
 * Binds three UI sliders to the master, music and effects volumes of a GameAudioService and shows
 * each one as a rounded percentage. Awake subscribes the slider handlers. Start and Open copy the
 * service's current volumes into the sliders, and slider changes write back to the service. The
 * service is looked up again before every read or write, so the panel still works if the service
 * only appears after the panel is created.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    public sealed class AudioSettingsPanel : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private Slider masterSlider;
        [SerializeField] private Slider musicSlider;
        [SerializeField] private Slider sfxSlider;
        [SerializeField] private TMP_Text masterValueText;
        [SerializeField] private TMP_Text musicValueText;
        [SerializeField] private TMP_Text sfxValueText;

        private GameAudioService _audio;
        /// <summary>
        /// Set while Refresh copies volumes into the sliders, so the handlers ignore any change
        /// raised meanwhile. SetValueWithoutNotify already suppresses the callbacks, so this is a
        /// second guard.
        /// </summary>
        private bool _binding;
        public bool IsOpen => root != null && root.activeSelf;

        private void Awake()
        {
            if (masterSlider != null) masterSlider.onValueChanged.AddListener(SetMaster);
            if (musicSlider != null) musicSlider.onValueChanged.AddListener(SetMusic);
            if (sfxSlider != null) sfxSlider.onValueChanged.AddListener(SetSfx);
        }

        private void Start()
        {
            ResolveAudio();
            Refresh();
            // Values are loaded first and the panel is hidden afterwards, so it always starts
            // closed even if root was left active in the scene.
            if (root != null && root.activeSelf) root.SetActive(false);
        }

        public void Open() { ResolveAudio(); Refresh(); if (root != null) root.SetActive(true); }
        public void Close() { if (root != null) root.SetActive(false); }
        private void ResolveAudio()
        {
            // Lookup order is GameContext.Audio, then GameAudioService.Active, then a scene search
            // for the first GameAudioService.
            _audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            if (_audio == null) _audio = FindFirstObjectByType<GameAudioService>();
        }

        private void Refresh()
        {
            ResolveAudio();
            // With no service found, the sliders keep their current positions and the labels are
            // left as they were.
            if (_audio == null) return;
            _binding = true;
            if (masterSlider != null) masterSlider.SetValueWithoutNotify(_audio.MasterVolume);
            if (musicSlider != null) musicSlider.SetValueWithoutNotify(_audio.MusicVolume);
            if (sfxSlider != null) sfxSlider.SetValueWithoutNotify(_audio.SfxVolume);
            UpdateLabels();
            _binding = false;
        }

        private void SetMaster(float value)
        {
            if (_binding) return;
            ResolveAudio();
            if (_audio != null) _audio.SetMasterVolume(value);
            UpdateLabels();
        }

        private void SetMusic(float value)
        {
            if (_binding) return;
            ResolveAudio();
            if (_audio != null) _audio.SetMusicVolume(value);
            UpdateLabels();
        }

        private void SetSfx(float value)
        {
            if (_binding) return;
            ResolveAudio();
            if (_audio != null) _audio.SetSfxVolume(value);
            // Plays a UI click at 0.45 volume after the effects level changes, so the new level is
            // audible at once. When the service has no library, a null clip is passed.
            if (_audio != null) _audio.PlayUi(_audio.Library != null ? _audio.Library.UiClick : null, 0.45f);
            UpdateLabels();
        }

        private void UpdateLabels()
        {
            // Each label shows the slider value scaled to a whole percent, for example 0.456
            // becomes 45.6 and is shown as "46%".
            if (masterValueText != null && masterSlider != null) masterValueText.text = $"{Mathf.RoundToInt(masterSlider.value * 100f)}%";
            if (musicValueText != null && musicSlider != null) musicValueText.text = $"{Mathf.RoundToInt(musicSlider.value * 100f)}%";
            if (sfxValueText != null && sfxSlider != null) sfxValueText.text = $"{Mathf.RoundToInt(sfxSlider.value * 100f)}%";
        }

        private void OnDestroy()
        {
            // Removes the listeners added in Awake.
            if (masterSlider != null) masterSlider.onValueChanged.RemoveListener(SetMaster);
            if (musicSlider != null) musicSlider.onValueChanged.RemoveListener(SetMusic);
            if (sfxSlider != null) sfxSlider.onValueChanged.RemoveListener(SetSfx);
        }
    }
}
