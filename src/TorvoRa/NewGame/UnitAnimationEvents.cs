using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Sits on the visual object that carries the Animator, where animation events look for their
    /// methods, and forwards those events to the unit that owns the visual.
    /// </summary>
    public sealed class UnitAnimationEvents : MonoBehaviour
    {
        private UnitActor _unit;

        public void Bind(UnitActor unit)
        {
            _unit = unit;
        }

        public void AttackHit()
        {
            if (_unit != null) _unit.OnAnimationAttackHit();
        }

        public void AttackFx()
        {
            if (_unit != null) _unit.OnAnimationAttackFx();
        }

        public void Footstep()
        {
            if (_unit != null) _unit.OnAnimationFootstep();
        }

        public void DeathFinished()
        {
            if (_unit != null) _unit.OnAnimationDeathFinished();
        }
    }
}
