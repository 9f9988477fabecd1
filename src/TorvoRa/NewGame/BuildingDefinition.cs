using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// One building type. Per-level values are arrays indexed by level - 1 (levels start at 1);
    /// a level past the end of an array uses its last entry, and an empty array gives 0.
    /// </summary>
    public sealed class BuildingDefinition : ScriptableObject
    {
        [SerializeField] private string id = "building";
        [SerializeField] private string displayName = "Здание";
        [SerializeField] private string description;
        [SerializeField] private Sprite icon;
        [SerializeField] private BuildingKind kind = BuildingKind.Decorative;
        [SerializeField, Min(0)] private int goldCost = 100;
        [SerializeField, Min(1f)] private float maxHealth = 400f;
        // Build time with one worker; more workers divide it.
        [SerializeField, Min(0f)] private float buildSeconds = 10f;
        [SerializeField, Min(1)] private int maxLevel = 1;

        [Header("Per level (index = level - 1)")]
        // Cost to go from level i + 1 to i + 2.
        [SerializeField] private int[] upgradeCosts = new int[0];
        [SerializeField] private int[] minerSlots = new int[0];
        [SerializeField] private int[] trainerSlots = new int[0];
        [SerializeField] private int[] barracksTiers = new int[0];
        [SerializeField] private int[] followerCapacityBonus = new int[0];
        [SerializeField] private int[] followerGrowthBonus = new int[0];

        public string Id => id;
        public string DisplayName => displayName;
        public string Description => description;
        public Sprite Icon => icon;
        public BuildingKind Kind => kind;
        public int GoldCost => goldCost;
        public float MaxHealth => maxHealth;
        public float BuildSeconds => buildSeconds;
        public int MaxLevel => maxLevel;

        /// <summary>
        /// Cost from level to level + 1; 0 at the top level.
        /// </summary>
        public int GetUpgradeCost(int level) => level >= maxLevel ? 0 : At(upgradeCosts, level);
        public int GetMinerSlots(int level) => At(minerSlots, level);
        public int GetTrainerSlots(int level) => At(trainerSlots, level);
        public int GetBarracksTier(int level) => At(barracksTiers, level);
        public int GetFollowerCapacityBonus(int level) => At(followerCapacityBonus, level);
        public int GetFollowerGrowthBonus(int level) => At(followerGrowthBonus, level);

        private static int At(int[] values, int level)
        {
            if (values.Length == 0) return 0;
            return values[Mathf.Clamp(level - 1, 0, values.Length - 1)];
        }
    }
}
