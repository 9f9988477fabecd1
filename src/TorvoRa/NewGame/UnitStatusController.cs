using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Timed status effects on a unit, counted on scaled time. Each effect holds one multiplier: a
    /// new application replaces it and restarts the timer, and an expired effect reads as 1.
    /// </summary>
    public sealed class UnitStatusController : MonoBehaviour
    {
        private float _slowMultiplier = 1f;
        private float _slowEndTime;
        private float _outgoingDamageMultiplier = 1f;
        private float _outgoingDamageEndTime;

        public float MoveSpeedMultiplier => Time.time < _slowEndTime ? _slowMultiplier : 1f;
        public float OutgoingDamageMultiplier => Time.time < _outgoingDamageEndTime ? _outgoingDamageMultiplier : 1f;

        public void ApplySlow(float multiplier, float duration)
        {
            _slowMultiplier = multiplier;
            _slowEndTime = Time.time + duration;
        }

        public void ApplyOutgoingDamageMultiplier(float multiplier, float duration)
        {
            _outgoingDamageMultiplier = multiplier;
            _outgoingDamageEndTime = Time.time + duration;
        }
    }
}
