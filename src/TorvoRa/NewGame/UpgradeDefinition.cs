using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// One forge research branch. Each bought level adds the per-level bonuses below: unit
    /// multipliers apply to the affected roles (1 + bonus × level), the tower damage bonus to
    /// player towers, and the wave interval reduction shortens the player's wave timer
    /// (1 − reduction × level).
    /// </summary>
    public sealed class UpgradeDefinition : ScriptableObject
    {
        [SerializeField] private string id = "upgrade";
        [SerializeField] private string displayName = "Улучшение";
        [SerializeField] private string description;
        [SerializeField] private Sprite icon;
        [SerializeField, Min(1)] private int maxLevel = 3;
        [SerializeField, Min(0)] private int baseCost = 100;
        [SerializeField, Min(0)] private int costPerLevel = 50;
        [SerializeField] private UnitRole[] affectedRoles = new UnitRole[0];

        [Header("Bonus per level")]
        [SerializeField, Min(0f)] private float unitDamageBonus;
        [SerializeField, Min(0f)] private float unitHealthBonus;
        [SerializeField, Min(0f)] private float unitRangeBonus;
        [SerializeField, Min(0f)] private float unitHealBonus;
        [SerializeField, Min(0f)] private float towerDamageBonus;
        [SerializeField, Range(0f, 0.3f)] private float waveIntervalReduction;

        public string Id => id;
        public string DisplayName => displayName;
        public string Description => description;
        public Sprite Icon => icon;
        public int MaxLevel => maxLevel;
        public float UnitDamageBonus => unitDamageBonus;
        public float UnitHealthBonus => unitHealthBonus;
        public float UnitRangeBonus => unitRangeBonus;
        public float UnitHealBonus => unitHealBonus;
        public float TowerDamageBonus => towerDamageBonus;
        public float WaveIntervalReduction => waveIntervalReduction;

        /// <summary>
        /// Price of the next level, rising with the level already bought.
        /// </summary>
        public int GetCost(int currentLevel) => baseCost + costPerLevel * currentLevel;

        public bool Affects(UnitRole role) => System.Array.IndexOf(affectedRoles, role) >= 0;
    }
}
