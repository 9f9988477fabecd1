using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// A sound with its playback settings. Unset (zero) values fall back to the defaults of
    /// GameAudioService.PlaySfx: volume 1, pitch 1, min distance 2, max distance 30.
    /// </summary>
    [System.Serializable]
    public struct AudioCue
    {
        [SerializeField] private AudioClip[] clips;
        [SerializeField] private float volume;
        [SerializeField] private float minPitch;
        [SerializeField] private float maxPitch;
        [SerializeField] private float spatialBlend;
        [SerializeField] private float minDistance;
        [SerializeField] private float maxDistance;

        public bool IsValid
        {
            get
            {
                if (clips == null) return false;
                for (int i = 0; i < clips.Length; i++)
                {
                    if (clips[i] != null) return true;
                }
                return false;
            }
        }

        public float EffectiveVolume => volume > 0f ? volume : 1f;
        public float SpatialBlend => spatialBlend;
        public float EffectiveMinDistance => minDistance > 0f ? minDistance : 2f;
        public float EffectiveMaxDistance => maxDistance > 0f ? maxDistance : 30f;

        /// <summary>
        /// A random clip of the set; null when there is none.
        /// </summary>
        public AudioClip PickClip()
        {
            if (clips == null || clips.Length == 0) return null;
            int index = Mathf.Min(clips.Length - 1, (int)(Random.value * clips.Length));
            return clips[index];
        }

        /// <summary>
        /// A random pitch between min and max; 1 when unset.
        /// </summary>
        public float PickPitch()
        {
            float low = minPitch > 0f ? minPitch : 1f;
            float high = maxPitch > low ? maxPitch : low;
            return low + (high - low) * Random.value;
        }
    }
}
