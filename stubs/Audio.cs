// Stand-in for the Unity engine's audio API (UnityEngine, UnityEngine.Audio). Nothing is heard: sources only keep time and log the clips they start.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Every clip is a silent placeholder that lasts 1 s.</summary>
    public class AudioClip : Object
    {
    }

    public enum AudioRolloffMode
    {
        Linear = 1
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<string> StartedClips = new List<string>();

        private bool _playing;
        private float _startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>True for 1 s of unscaled time from Play (always while looping), false while the listener is paused unless ignoreListenerPause.</summary>
        public bool isPlaying
        {
            get
            {
                if (!_playing || (AudioListener.pause && !ignoreListenerPause)) return false;
                return loop || Time.unscaledTime - _startTime < 1f;
            }
        }

        public void Play()
        {
            _playing = true;
            _startTime = Time.unscaledTime;
            StartedClips.Add(clip.name);
        }

        public void Stop()
        {
            _playing = false;
        }

        public void Pause()
        {
            _playing = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
