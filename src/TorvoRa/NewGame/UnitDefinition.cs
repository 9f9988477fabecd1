/*
 * Holds the authoring data for one unit type as serialized fields behind read-only properties,
 * with no computation or validation beyond Inspector limits. The role drives several shown paths:
 * ProjectileSettings.Resolve gives Ranged units the shared arrow and Siege units the bolt,
 * TargetScanner.FindBestEnemy makes Siege units look at structures before units, and
 * UpgradeDefinition.Affects matches forge branches by role. The projectile group here is the
 * fallback when Resolve returns null, as it does for every other role.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// One unit type: cost, unlock tier, combat stats and its own projectile values.
    /// </summary>
    public sealed class UnitDefinition : ScriptableObject
    {
        [Header("Identity")]
        [SerializeField] private string id = "unit";
        [SerializeField] private string displayName = "Юнит";
        [SerializeField] private Sprite icon;
        [SerializeField] private string description;
        [SerializeField] private string strongAgainst;
        [SerializeField] private string weakAgainst;
        /// <summary>
        /// Front is neither Ranged nor Siege, so Resolve returns no shared projectile for it and
        /// target search looks at units before structures.
        /// </summary>
        [SerializeField] private UnitRole role = UnitRole.Front;
        [SerializeField, Min(0)] private int goldCost = 50;
        // Unlocked when this is at most the barracks tier.
        [SerializeField, Min(0)] private int unlockTier = 1;

        [Header("Combat")]
        [SerializeField, Min(1f)] private float maxHealth = 100f;
        [SerializeField, Min(0f)] private float damage = 10f;
        [SerializeField, Min(0f)] private float armor;
        [SerializeField] private ArmorType armorType = ArmorType.Medium;
        [SerializeField] private DamageType damageType = DamageType.Normal;
        [SerializeField, Min(0.1f)] private float attackRange = 1.5f;
        /// <summary>
        /// The 0.05 floor caps the rate at 20 attacks per second.
        /// </summary>
        [SerializeField, Min(0.05f)] private float attackCooldown = 1f;
        [SerializeField, Min(0f)] private float attackWindup = 0.3f;
        /// <summary>
        /// Heal amount and range both default to 0, so a unit has no heal unless they are set; for
        /// player units the forge heal multiplier is passed along at spawn.
        /// </summary>
        [SerializeField, Min(0f)] private float healAmount;
        [SerializeField, Min(0f)] private float healRange;
        [SerializeField, Min(0.05f)] private float healCooldown = 2f;
        [SerializeField, Min(0f)] private float splashRadius;
        [SerializeField, Min(0.5f)] private float targetSearchRadius = 8f;
        [SerializeField, Min(0f)] private float stoppingDistancePadding = 0.2f;
        [SerializeField, Min(0.1f)] private float deathCleanupDelay = 3f;

        [Header("Movement")]
        [SerializeField, Min(0.1f)] private float moveSpeed = 3f;
        [SerializeField, Min(0f)] private float angularSpeed = 540f;
        [SerializeField, Min(0f)] private float acceleration = 12f;

        [Header("Projectile")]
        [SerializeField] private GameObject projectilePrefab;
        /// <summary>
        /// The default matches ProjectileProfile's unit origin offset of (0, 1.2, 0.4).
        /// </summary>
        [SerializeField] private Vector3 projectileOriginOffset = new Vector3(0f, 1.2f, 0.4f);
        [SerializeField] private Vector3 projectileEulerOffset;
        [SerializeField, Min(0.1f)] private float projectileSpeed = 18f;
        [SerializeField, Min(0.01f)] private float projectileScaleMultiplier = 1f;
        [SerializeField] private float projectileTargetHeight = 0.5f;

        public string Id => id;
        public string DisplayName => displayName;
        public Sprite Icon => icon;
        public string Description => description;
        public string StrongAgainst => strongAgainst;
        public string WeakAgainst => weakAgainst;
        public UnitRole Role => role;
        public int GoldCost => goldCost;
        public int UnlockTier => unlockTier;
        public float MaxHealth => maxHealth;
        public float Damage => damage;
        public float Armor => armor;
        public ArmorType ArmorType => armorType;
        public DamageType DamageType => damageType;
        public float AttackRange => attackRange;
        public float AttackCooldown => attackCooldown;
        public float AttackWindup => attackWindup;
        public float HealAmount => healAmount;
        public float HealRange => healRange;
        public float HealCooldown => healCooldown;
        public float SplashRadius => splashRadius;
        public float TargetSearchRadius => targetSearchRadius;
        public float StoppingDistancePadding => stoppingDistancePadding;
        public float DeathCleanupDelay => deathCleanupDelay;
        public float MoveSpeed => moveSpeed;
        public float AngularSpeed => angularSpeed;
        public float Acceleration => acceleration;
        public GameObject ProjectilePrefab => projectilePrefab;
        public Vector3 ProjectileOriginOffset => projectileOriginOffset;
        public Vector3 ProjectileEulerOffset => projectileEulerOffset;
        public float ProjectileSpeed => projectileSpeed;
        public float ProjectileScaleMultiplier => projectileScaleMultiplier;
        public float ProjectileTargetHeight => projectileTargetHeight;
    }
}
