using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// How a unit or tower model is animated. The fallbacks let hits and death cleanup run on
    /// timers when the model sends no animation events.
    /// </summary>
    public sealed class AnimatorProfile : ScriptableObject
    {
        [SerializeField] private string attackTrigger = "Attack";
        [SerializeField] private bool applyRootMotion;
        [SerializeField] private bool allowAttackWindupFallback = true;
        [SerializeField] private bool allowDeathTimerFallback = true;

        public string AttackTrigger => attackTrigger;
        public bool ApplyRootMotion => applyRootMotion;
        public bool AllowAttackWindupFallback => allowAttackWindupFallback;
        public bool AllowDeathTimerFallback => allowDeathTimerFallback;
    }
}
