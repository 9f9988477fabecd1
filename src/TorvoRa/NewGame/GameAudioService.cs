/*
 * Owns a pool of code-created one-shot AudioSources, a looping music source and a looping
 * battle-ambience source, all parented under this object, and applies player volumes persisted in
 * PlayerPrefs. Awake publishes the instance as Active, loads the library from Resources when none
 * is assigned, reads the saved volumes, builds the sources and clears any pause. Sound effects
 * pass through PlayInternal, which drops repeats of one clip within a short cooldown, then takes
 * an idle pooled source or steals one in round-robin order. Battle ambience is driven by a target
 * intensity; LateUpdate fades the real volume toward it and pauses the source once it is silent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Центральная точка воспроизведения 3D/2D SFX, музыки и пользовательских громкостей.
    /// AudioSource создаются кодом как дочерние объекты сервиса.
    /// </summary>
    public sealed class GameAudioService : MonoBehaviour
    {
        /// <summary>
        /// Set to the last instance whose Awake ran; OnDestroy clears it only when it still points
        /// at that instance.
        /// </summary>
        public static GameAudioService Active { get; private set; }

        /// <summary>
        /// These are the PlayerPrefs keys for the three volume sliders; LoadSettings falls back to
        /// the inspector values when a key is absent.
        /// </summary>
        private const string MasterKey = "TorvoRa.Audio.Master";
        private const string MusicKey = "TorvoRa.Audio.Music";
        private const string SfxKey = "TorvoRa.Audio.Sfx";
        private const string ResourceLibraryName = "GameAudioLibrary";

        [SerializeField] private GameAudioLibrary library;
        [SerializeField, Range(0f, 1f)] private float masterVolume = 1f;
        [SerializeField, Range(0f, 1f)] private float musicVolume = 0.8f;
        [SerializeField, Range(0f, 1f)] private float sfxVolume = 0.9f;
        [SerializeField] private AudioMixerGroupReference optionalMixer;
        /// <summary>
        /// Initialize tops the pool up to this size. When every source is busy, GetAvailableSource
        /// interrupts one.
        /// </summary>
        [SerializeField, Min(4)] private int sourcePoolSize = 20;
        /// <summary>
        /// Seconds of unscaled time during which a second request for the same clip is ignored.
        /// </summary>
        [SerializeField, Min(0f)] private float sameClipCooldown = 0.035f;

        [Header("Battle ambience")]
        [SerializeField, Range(0f, 1f)] private float battleAmbienceMaxVolume = 0.22f;
        /// <summary>
        /// Volume units per unscaled second used by MoveTowards in LateUpdate; at 2.5, a fade from
        /// 0 to 0.22 takes about 0.09 s.
        /// </summary>
        [SerializeField, Min(0.1f)] private float battleAmbienceFadeSpeed = 2.5f;
        [SerializeField, Range(0f, 1f)] private float battleAmbienceSpatialBlend = 0.72f;
        [SerializeField, Min(0.1f)] private float battleAmbienceMinDistance = 8f;
        [SerializeField, Min(1f)] private float battleAmbienceMaxDistance = 65f;

        private readonly List<AudioSource> _sources = new List<AudioSource>();
        /// <summary>
        /// Earliest unscaled time at which each clip may play again; an entry is kept for every
        /// distinct clip that has played.
        /// </summary>
        private readonly Dictionary<AudioClip, float> _nextClipTime = new Dictionary<AudioClip, float>();
        private AudioSource _musicSource;
        private AudioSource _battleSource;
        private int _reuseIndex;
        /// <summary>
        /// Gain chosen by the caller of PlayMusic, kept apart so ApplyVolumes can rescale by
        /// musicVolume without losing it.
        /// </summary>
        private float _musicGain = 1f;
        /// <summary>
        /// The desired ambience intensity from 0 to 1; only LateUpdate turns it into the actual
        /// source volume.
        /// </summary>
        private float _battleTargetIntensity;
        private bool _gameplayPaused;

        public GameAudioLibrary Library => library;
        public float MasterVolume => masterVolume;
        public float MusicVolume => musicVolume;
        public float SfxVolume => sfxVolume;
        public bool GameplayPaused => _gameplayPaused;

        private void Awake()
        {
            Active = this;
            if (library == null)
                library = Resources.Load<GameAudioLibrary>(ResourceLibraryName);
            LoadSettings();
            Initialize();
            SetGameplayPaused(false);
        }

        /// <summary>
        /// Each source is created only when missing, and the pool only grows to sourcePoolSize, so
        /// the play and ambience methods can call this before every use at little cost.
        /// </summary>
        public void Initialize()
        {
            if (library == null) library = Resources.Load<GameAudioLibrary>(ResourceLibraryName);
            if (_musicSource == null)
            {
                var go = new GameObject("MusicSource");
                go.transform.SetParent(transform, false);
                _musicSource = go.AddComponent<AudioSource>();
                _musicSource.playOnAwake = false;
                _musicSource.loop = true;
                _musicSource.spatialBlend = 0f;
                // Music keeps playing under AudioListener.pause, while the ambience and pooled
                // sources are silenced by it.
                _musicSource.ignoreListenerPause = true;
                AssignMixer(_musicSource);
            }

            if (_battleSource == null)
            {
                var ambience = new GameObject("BattleAmbienceSource");
                ambience.transform.SetParent(transform, false);
                _battleSource = ambience.AddComponent<AudioSource>();
                _battleSource.playOnAwake = false;
                _battleSource.loop = true;
                // It starts silent, and LateUpdate fades it in toward the target.
                _battleSource.volume = 0f;
                _battleSource.dopplerLevel = 0f;
                _battleSource.rolloffMode = AudioRolloffMode.Linear;
                _battleSource.ignoreListenerPause = false;
                AssignMixer(_battleSource);
            }

            // Objects get two-digit numbered names, for example AudioOneShot_07.
            while (_sources.Count < sourcePoolSize)
            {
                var go = new GameObject($"AudioOneShot_{_sources.Count:00}");
                go.transform.SetParent(transform, false);
                var source = go.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.loop = false;
                source.dopplerLevel = 0f;
                source.ignoreListenerPause = false;
                AssignMixer(source);
                _sources.Add(source);
            }

            ApplyVolumes();
        }

        public void Play(AudioCue cue, Vector3 position)
        {
            var clip = cue.PickClip();
            // When the cue yields no clip, nothing plays and no cooldown is recorded.
            if (clip == null) return;
            PlaySfx(clip, position, cue.EffectiveVolume, cue.PickPitch(), cue.SpatialBlend, cue.EffectiveMinDistance, cue.EffectiveMaxDistance);
        }

        public void PlaySfx(AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f,
            float spatialBlend = 0f, float minDistance = 2f, float maxDistance = 30f)
        {
            PlayInternal(clip, position, volume, pitch, spatialBlend, minDistance, maxDistance, false);
        }

        public void PlayUi(AudioClip clip, float volume = 1f)
        {
            // UI sounds are 2D, at pitch 1, and ignore the pause, so menu clicks stay audible
            // while gameplay and the listener are paused.
            PlayInternal(clip, Vector3.zero, volume, 1f, 0f, 1f, 2f, true);
        }

        private void PlayInternal(AudioClip clip, Vector3 position, float volume, float pitch,
            float spatialBlend, float minDistance, float maxDistance, bool ignorePause)
        {
            // A zero SFX volume returns before the cooldown is touched.
            if (clip == null || sfxVolume <= 0f) return;
            if (_gameplayPaused && !ignorePause) return;
            float now = Time.unscaledTime;
            // The cooldown is checked before a source is taken, so a blocked repeat never
            // interrupts a playing sound. With the default 0.035 s, the same clip requested at
            // 1.000 s and again at 1.020 s plays only once.
            if (_nextClipTime.TryGetValue(clip, out float nextTime) && now < nextTime) return;
            _nextClipTime[clip] = now + sameClipCooldown;

            Initialize();
            var source = GetAvailableSource();
            source.transform.position = position;
            source.clip = clip;
            // Only the SFX level is applied per source; the master level comes through
            // AudioListener.volume.
            source.volume = Mathf.Clamp01(volume) * sfxVolume;
            source.pitch = Mathf.Clamp(pitch, 0.1f, 3f);
            source.spatialBlend = Mathf.Clamp01(spatialBlend);
            source.minDistance = Mathf.Max(0.1f, minDistance);
            // This keeps maxDistance from falling below minDistance when a caller passes the two
            // reversed.
            source.maxDistance = Mathf.Max(source.minDistance, maxDistance);
            // Reset on every play, because a pooled source may last have served a UI sound that
            // ignored the pause.
            source.ignoreListenerPause = ignorePause;
            source.Play();
        }

        public void PlayMusic(AudioClip clip, bool loop = true, float volume = 1f)
        {
            if (clip == null)
            {
                StopMusic();
                return;
            }

            Initialize();
            // If the same clip is already playing, only its loop flag and volume change, so the
            // track does not restart.
            if (_musicSource.clip == clip && _musicSource.isPlaying)
            {
                _musicSource.loop = loop;
                _musicGain = Mathf.Clamp01(volume);
                _musicSource.volume = _musicGain * musicVolume;
                return;
            }

            _musicSource.Stop();
            _musicSource.clip = clip;
            _musicSource.loop = loop;
            _musicGain = Mathf.Clamp01(volume);
            _musicSource.volume = _musicGain * musicVolume;
            _musicSource.Play();
        }

        public void StopMusic()
        {
            if (_musicSource == null) return;
            _musicSource.Stop();
            // Clearing the clip makes a later PlayMusic with the same clip start over instead of
            // taking the already-playing branch.
            _musicSource.clip = null;
        }

        public void SetBattleAmbience(AudioClip clip, Vector3 position, float intensity)
        {
            Initialize();
            // A null clip turns the target to zero, which fades out whatever is playing.
            _battleTargetIntensity = clip != null ? Mathf.Clamp01(intensity) : 0f;
            // BattleAudioDirector calls this on every scan. It only sets the target, placement and
            // clip; the volume itself changes in LateUpdate.
            if (_battleSource == null) return;
            _battleSource.transform.position = position;
            _battleSource.spatialBlend = battleAmbienceSpatialBlend;
            _battleSource.minDistance = Mathf.Max(0.1f, battleAmbienceMinDistance);
            _battleSource.maxDistance = Mathf.Max(_battleSource.minDistance, battleAmbienceMaxDistance);
            if (clip == null) return;
            // Changing the clip stops the old one, so the new clip starts from its beginning.
            if (_battleSource.clip != clip)
            {
                _battleSource.Stop();
                _battleSource.clip = clip;
            }
            // Playback starts at the current volume, which may be zero, and LateUpdate fades it
            // up.
            if (!_gameplayPaused && _battleTargetIntensity > 0.001f && !_battleSource.isPlaying)
                _battleSource.Play();
        }

        public void StopBattleAmbience()
        {
            // Only the target drops, so LateUpdate fades the volume down and pauses the source
            // with no abrupt cut.
            _battleTargetIntensity = 0f;
        }

        /// <summary>
        /// На паузе заглушает основной listener и фоновый бой. Меню/экран результата используют
        /// UI-one-shot с ignorePause, чтобы клики оставались слышны при остановленном gameplay.
        /// </summary>
        public void SetGameplayPaused(bool paused)
        {
            _gameplayPaused = paused;
            // The listener pause silences every source without ignoreListenerPause, which means
            // the pooled SFX and the ambience, but not the music.
            AudioListener.pause = paused;
            // On resume, this restarts an ambience that LateUpdate paused while its target was
            // still above zero.
            if (!paused && _battleSource != null && _battleTargetIntensity > 0.001f &&
                _battleSource.clip != null && !_battleSource.isPlaying)
                _battleSource.Play();
        }

        private void LateUpdate()
        {
            if (_battleSource == null) return;
            // For example, intensity 0.58 × 0.22 × sfx 0.9 gives a target volume of about 0.115.
            float target = _gameplayPaused
                ? 0f
                : _battleTargetIntensity * battleAmbienceMaxVolume * sfxVolume;
            // Unscaled delta time lets the fade progress even while the time scale is zero.
            _battleSource.volume = Mathf.MoveTowards(_battleSource.volume, target, battleAmbienceFadeSpeed * Time.unscaledDeltaTime);
            if (_gameplayPaused || _battleTargetIntensity <= 0.001f)
            {
                // Pause is used rather than Stop, so the loop resumes from the same position.
                if (_battleSource.volume <= 0.001f && _battleSource.isPlaying)
                    _battleSource.Pause();
            }
        }

        public void SetMasterVolume(float value)
        {
            masterVolume = Mathf.Clamp01(value);
            // Each setter saves at once, so the value survives a restart without a separate save
            // step.
            PlayerPrefs.SetFloat(MasterKey, masterVolume);
            PlayerPrefs.Save();
            ApplyVolumes();
        }

        public void SetMusicVolume(float value)
        {
            musicVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(MusicKey, musicVolume);
            PlayerPrefs.Save();
            ApplyVolumes();
        }

        public void SetSfxVolume(float value)
        {
            sfxVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(SfxKey, sfxVolume);
            PlayerPrefs.Save();
            ApplyVolumes();
        }

        private void LoadSettings()
        {
            masterVolume = PlayerPrefs.GetFloat(MasterKey, masterVolume);
            musicVolume = PlayerPrefs.GetFloat(MusicKey, musicVolume);
            sfxVolume = PlayerPrefs.GetFloat(SfxKey, sfxVolume);
        }

        private void ApplyVolumes()
        {
            // Master volume is applied once, to the listener, rather than to each source.
            AudioListener.volume = masterVolume;
            if (_musicSource != null) _musicSource.volume = _musicGain * musicVolume;
            if (_battleSource != null)
            {
                float target = _gameplayPaused
                    ? 0f
                    : _battleTargetIntensity * battleAmbienceMaxVolume * sfxVolume;
                // Min lowers the ambience at once when SFX volume drops; a rise leaves the volume
                // as it is, and LateUpdate fades it up.
                _battleSource.volume = Mathf.Min(_battleSource.volume, target);
            }
        }

        private AudioSource GetAvailableSource()
        {
            // An idle source is always preferred. Only when all are playing does one get
            // interrupted.
            for (int i = 0; i < _sources.Count; i++)
            {
                if (!_sources[i].isPlaying) return _sources[i];
            }

            // Round-robin theft: with 20 sources and _reuseIndex at 23, source 3 is stopped and
            // reused.
            var reused = _sources[_reuseIndex % _sources.Count];
            _reuseIndex++;
            reused.Stop();
            return reused;
        }

        private void AssignMixer(AudioSource source)
        {
            // With no reference or no group set, the source keeps its default output.
            if (source != null && optionalMixer != null && optionalMixer.Group != null)
                source.outputAudioMixerGroup = optionalMixer.Group;
        }

        private void OnDestroy()
        {
            if (Active == this)
            {
                Active = null;
                // AudioListener.pause is global, so it is cleared here to keep a destroyed service
                // from leaving the game muted.
                AudioListener.pause = false;
            }
        }
    }

    /// <summary>
    /// A serializable holder for the optional mixer group; AssignMixer treats a missing holder or
    /// an empty Group as no mixer.
    /// </summary>
    [Serializable]
    public sealed class AudioMixerGroupReference
    {
        public UnityEngine.Audio.AudioMixerGroup Group;
    }
}
