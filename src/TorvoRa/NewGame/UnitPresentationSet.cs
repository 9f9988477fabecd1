/*
 * Bundles the unit's spawn, attack, impact, hurt, death and heal feedback as audio and VFX pairs,
 * plus footstep audio and an animator profile, all exposed read-only; nothing here plays a cue or
 * checks that one is assigned.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Sounds, effects and animator profile of one unit type.
    /// </summary>
    public sealed class UnitPresentationSet : ScriptableObject
    {
        /// <summary>
        /// From an AnimatorProfile, UnitAnimatorDriver.Bind reads the attack trigger name and the
        /// root-motion flag; a null profile leaves the attack trigger at "Attack".
        /// </summary>
        [SerializeField] private AnimatorProfile animatorProfile;
        [SerializeField] private AudioCue spawnAudio;
        [SerializeField] private VfxCue spawnVfx;
        [SerializeField] private AudioCue attackAudio;
        [SerializeField] private VfxCue attackVfx;
        [SerializeField] private AudioCue impactAudio;
        [SerializeField] private VfxCue impactVfx;
        [SerializeField] private AudioCue hurtAudio;
        [SerializeField] private VfxCue hurtVfx;
        [SerializeField] private AudioCue deathAudio;
        [SerializeField] private VfxCue deathVfx;
        [SerializeField] private AudioCue healAudio;
        [SerializeField] private VfxCue healVfx;
        /// <summary>
        /// Footsteps get sound only, with no VFX partner; UnitAnimationEvents.Footstep forwards the
        /// animation event to the owning unit.
        /// </summary>
        [SerializeField] private AudioCue footstepAudio;

        public AnimatorProfile AnimatorProfile => animatorProfile;
        public AudioCue SpawnAudio => spawnAudio;
        public VfxCue SpawnVfx => spawnVfx;
        public AudioCue AttackAudio => attackAudio;
        public VfxCue AttackVfx => attackVfx;
        public AudioCue ImpactAudio => impactAudio;
        public VfxCue ImpactVfx => impactVfx;
        public AudioCue HurtAudio => hurtAudio;
        public VfxCue HurtVfx => hurtVfx;
        public AudioCue DeathAudio => deathAudio;
        public VfxCue DeathVfx => deathVfx;
        public AudioCue HealAudio => healAudio;
        public VfxCue HealVfx => healVfx;
        public AudioCue FootstepAudio => footstepAudio;
    }
}
