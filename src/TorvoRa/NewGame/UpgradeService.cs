using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// The player's forge research. Levels are bought one at a time while the forge stands; every
    /// multiplier is 1 with nothing bought.
    /// </summary>
    public sealed class UpgradeService : MonoBehaviour
    {
        private readonly Dictionary<UpgradeDefinition, int> _levels = new Dictionary<UpgradeDefinition, int>();

        /// <summary>
        /// Carries the upgrade and its new level.
        /// </summary>
        public event Action<UpgradeDefinition, int> UpgradePurchased;

        public int GetLevel(UpgradeDefinition definition)
        {
            return definition != null && _levels.TryGetValue(definition, out int level) ? level : 0;
        }

        /// <summary>
        /// Needs the player's forge, a level below the maximum and the gold for the next level;
        /// gold is spent last, so a refused purchase charges nothing.
        /// </summary>
        public bool TryPurchase(UpgradeDefinition definition)
        {
            if (definition == null || !BuildingRuntime.IsBuilt(BuildingKind.Forge))
            {
                return false;
            }

            int level = GetLevel(definition);
            if (level >= definition.MaxLevel || GameContext.Economy == null || !GameContext.Economy.TrySpend(definition.GetCost(level)))
            {
                return false;
            }

            _levels[definition] = level + 1;
            UpgradePurchased?.Invoke(definition, level + 1);
            return true;
        }

        /// <summary>
        /// Levels bought across every upgrade that affects the role (the "+N" badge).
        /// </summary>
        public int GetRoleUpgradeLevel(UnitRole role)
        {
            int total = 0;
            foreach (KeyValuePair<UpgradeDefinition, int> pair in _levels)
            {
                if (pair.Key.Affects(role))
                {
                    total += pair.Value;
                }
            }

            return total;
        }

        /// <summary>
        /// Unit multipliers count only the upgrades that affect the role. Example: two levels of a
        /// 0.1 damage bonus give 1.2.
        /// </summary>
        public float GetUnitDamageMultiplier(UnitRole role)
        {
            return 1f + Sum(upgrade => upgrade.Affects(role) ? upgrade.UnitDamageBonus : 0f);
        }

        public float GetUnitHealthMultiplier(UnitRole role)
        {
            return 1f + Sum(upgrade => upgrade.Affects(role) ? upgrade.UnitHealthBonus : 0f);
        }

        public float GetUnitRangeMultiplier(UnitRole role)
        {
            return 1f + Sum(upgrade => upgrade.Affects(role) ? upgrade.UnitRangeBonus : 0f);
        }

        public float GetUnitHealMultiplier(UnitRole role)
        {
            return 1f + Sum(upgrade => upgrade.Affects(role) ? upgrade.UnitHealBonus : 0f);
        }

        /// <summary>
        /// For player towers.
        /// </summary>
        public float GetTowerDamageMultiplier()
        {
            return 1f + Sum(upgrade => upgrade.TowerDamageBonus);
        }

        /// <summary>
        /// WaveDirector keeps the interval at 5 s or more.
        /// </summary>
        public float GetWaveIntervalMultiplier()
        {
            return 1f - Sum(upgrade => upgrade.WaveIntervalReduction);
        }

        /// <summary>
        /// The per-level value times the level bought, summed over the bought upgrades.
        /// </summary>
        private float Sum(Func<UpgradeDefinition, float> perLevel)
        {
            float total = 0f;
            foreach (KeyValuePair<UpgradeDefinition, int> pair in _levels)
            {
                total += perLevel(pair.Key) * pair.Value;
            }

            return total;
        }
    }
}
