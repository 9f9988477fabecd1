/*
 * Bind must run before the other calls: it stores the Animator and profile and caches, for each
 * parameter, whether the controller declares it with the expected type. SetMoveSpeed,
 * SetMoveIntent and the Play methods then check that cached flag and a non-null animator before
 * writing, so before any Bind every flag is false and they do nothing. Calling Bind again
 * recomputes all flags for the new animator.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Drives the unit's visual Animator. Each parameter is written only when the bound controller
    /// declares it, so a controller lacking one (or no animator at all) is simply left alone.
    /// </summary>
    public sealed class UnitAnimatorDriver : MonoBehaviour
    {
        /// <summary>
        /// Hashes of the fixed parameter names are computed once for all instances; only the attack
        /// trigger's name comes from the profile.
        /// </summary>
        private static readonly int SpeedHash = Animator.StringToHash("Speed");
        private static readonly int MovingHash = Animator.StringToHash("IsMoving");
        private static readonly int HitHash = Animator.StringToHash("Hit");
        private static readonly int DeathHash = Animator.StringToHash("Death");

        private Animator _animator;
        private int _attackHash;
        private bool _hasSpeed;
        private bool _hasMoving;
        private bool _hasAttack;
        private bool _hasHit;
        private bool _hasDeath;

        public AnimatorProfile Profile { get; private set; }

        public void Bind(Animator animator, AnimatorProfile profile)
        {
            _animator = animator;
            Profile = profile;
            // The attack trigger defaults to "Attack", as on towers.
            string attackTrigger = profile != null ? profile.AttackTrigger : "Attack";
            // A null trigger name from the profile is replaced so StringToHash always receives a
            // string; whether attacks play is then decided by the parameter lookup below.
            _attackHash = Animator.StringToHash(attackTrigger ?? string.Empty);
            _hasSpeed = AnimatorParameterUtility.HasParameter(animator, SpeedHash, AnimatorControllerParameterType.Float);
            _hasMoving = AnimatorParameterUtility.HasParameter(animator, MovingHash, AnimatorControllerParameterType.Bool);
            _hasAttack = AnimatorParameterUtility.HasParameter(animator, _attackHash, AnimatorControllerParameterType.Trigger);
            _hasHit = AnimatorParameterUtility.HasParameter(animator, HitHash, AnimatorControllerParameterType.Trigger);
            _hasDeath = AnimatorParameterUtility.HasParameter(animator, DeathHash, AnimatorControllerParameterType.Trigger);
            // With no profile the animator keeps its own root-motion setting.
            if (animator != null && profile != null)
            {
                animator.applyRootMotion = profile.ApplyRootMotion;
            }
        }

        public void SetMoveSpeed(float normalized)
        {
            // No clamping happens here; keeping the value normalized is the caller's job.
            if (_hasSpeed && _animator != null) _animator.SetFloat(SpeedHash, normalized);
        }

        public void SetMoveIntent(bool moving)
        {
            if (_hasMoving && _animator != null) _animator.SetBool(MovingHash, moving);
        }

        public void PlayAttack()
        {
            Trigger(_hasAttack, _attackHash);
        }

        public void PlayHit()
        {
            Trigger(_hasHit, HitHash);
        }

        public void PlayDeath()
        {
            Trigger(_hasDeath, DeathHash);
        }

        private void Trigger(bool present, int hash)
        {
            if (!present || _animator == null) return;
            // Reset first so a trigger left unconsumed does not queue a second play.
            _animator.ResetTrigger(hash);
            _animator.SetTrigger(hash);
        }
    }
}
