/*
 * Bundles the tower's attack, impact and destruction feedback as audio and VFX pairs plus an
 * animator profile, all exposed read-only; nothing here plays a cue or checks that one is
 * assigned.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Sounds, effects and animator profile of one tower type.
    /// </summary>
    public sealed class TowerPresentationSet : ScriptableObject
    {
        /// <summary>
        /// From an AnimatorProfile, UnitAnimatorDriver.Bind reads the attack trigger name and the
        /// root-motion flag.
        /// </summary>
        [SerializeField] private AnimatorProfile animatorProfile;
        [SerializeField] private AudioCue attackAudio;
        [SerializeField] private VfxCue attackVfx;
        [SerializeField] private AudioCue impactAudio;
        [SerializeField] private VfxCue impactVfx;
        [SerializeField] private AudioCue destroyedAudio;
        [SerializeField] private VfxCue destroyedVfx;

        public AnimatorProfile AnimatorProfile => animatorProfile;
        public AudioCue AttackAudio => attackAudio;
        public VfxCue AttackVfx => attackVfx;
        public AudioCue ImpactAudio => impactAudio;
        public VfxCue ImpactVfx => impactVfx;
        public AudioCue DestroyedAudio => destroyedAudio;
        public VfxCue DestroyedVfx => destroyedVfx;
    }
}
