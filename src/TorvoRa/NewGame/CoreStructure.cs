using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// A team's core: the player's base or the enemy's altar. Its death ends the match
    /// (MatchService listens to Entity.Died). Melee units attacking it each hold a point on a ring
    /// around it, so they spread out instead of stacking on one spot.
    /// </summary>
    [RequireComponent(typeof(CombatEntity))]
    public sealed class CoreStructure : MonoBehaviour
    {
        private const int MeleeSlotCount = 16;

        [SerializeField] private Team team = Team.Player;
        [SerializeField, Min(1f)] private float maxHealth = 2000f;
        [SerializeField, Min(0f)] private float armor = 5f;
        [SerializeField] private ArmorType armorType = ArmorType.Fortified;

        private readonly Dictionary<UnitActor, int> _meleeSlots = new Dictionary<UnitActor, int>();
        private readonly int[] _slotUsers = new int[MeleeSlotCount];

        public CombatEntity Entity { get; private set; }

        private void Awake()
        {
            // Initialised in Awake so the HUD and the match service read the full health at Start.
            Entity = GetComponent<CombatEntity>();
            Entity.Initialize(team, team == Team.Player ? TargetCategory.Base : TargetCategory.Altar, maxHealth, armor, armorType);
        }

        /// <summary>
        /// A unit keeps the slot it got first. A new unit takes the least used slot, and among
        /// those the one facing it, so units arriving from one lane fan out on that side. The
        /// point lies outside the core's collider at 60% of the unit's attack range.
        /// </summary>
        public Vector3 GetMeleeAttackPoint(UnitActor unit, NavMeshAgent agent, float attackRange)
        {
            if (!_meleeSlots.TryGetValue(unit, out int slot))
            {
                slot = ChooseSlot(unit.transform.position);
                _meleeSlots[unit] = slot;
                _slotUsers[slot]++;
            }

            Vector3 center = transform.position;
            Vector3 direction = Quaternion.Euler(0f, slot * 360f / MeleeSlotCount, 0f) * Vector3.forward;
            // Starting far outside the core, the closest collider point is on the surface facing
            // this direction.
            Vector3 surface = Entity.GetClosestPoint(center + direction * 100f);
            surface.y = center.y;
            return surface + direction * Mathf.Max(0.3f, attackRange * 0.6f);
        }

        public void ReleaseMeleeAttackPoint(UnitActor unit)
        {
            if (_meleeSlots.Remove(unit, out int slot))
            {
                _slotUsers[slot]--;
            }
        }

        private int ChooseSlot(Vector3 from)
        {
            Vector3 toUnit = from - transform.position;
            // The yaw of the unit seen from the core, measured like the slots' Euler yaw.
            float preferredAngle = Mathf.Atan2(toUnit.x, toUnit.z) * Mathf.Rad2Deg;
            int best = 0;
            float bestAngle = float.MaxValue;
            for (int i = 0; i < MeleeSlotCount; i++)
            {
                float slotAngle = i * 360f / MeleeSlotCount;
                float angleGap = Mathf.Abs(Mathf.DeltaAngle(preferredAngle, slotAngle));
                if (_slotUsers[i] < _slotUsers[best] || (_slotUsers[i] == _slotUsers[best] && angleGap < bestAngle))
                {
                    best = i;
                    bestAngle = angleGap;
                }
            }

            return best;
        }
    }
}
