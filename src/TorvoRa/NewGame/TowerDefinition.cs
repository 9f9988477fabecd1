/*
 * Holds the authoring data for one tower type as serialized fields behind read-only properties;
 * nothing is computed or validated here, and the Min and Range attributes only limit values edited
 * in the Inspector. The projectile group is a per-tower fallback: ProjectileSettings.Resolve
 * returns the shared bolt for the ballista's definition, the shared arrow for the watch tower's
 * and null for any other tower.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// One tower type: single-shot, splash or slow aura, with its own projectile values.
    /// </summary>
    public sealed class TowerDefinition : ScriptableObject
    {
        [SerializeField] private string id = "tower";
        [SerializeField] private string displayName = "Башня";
        [SerializeField] private Sprite icon;
        /// <summary>
        /// Zero is allowed by the Min bound, which makes the tower free.
        /// </summary>
        [SerializeField, Min(0)] private int goldCost = 120;
        // Build time with one worker; more workers divide it.
        [SerializeField, Min(0f)] private float buildSeconds = 8f;
        [SerializeField] private TowerMode mode = TowerMode.Single;

        [Header("Combat")]
        // Capped per mode by TowerActor: Splash 9.5, SlowAura 6.5, Single 7.5.
        [SerializeField, Min(0.1f)] private float range = 7f;
        [SerializeField, Min(0f)] private float damage = 15f;
        /// <summary>
        /// The 0.15 floor bounds the fire rate at about 6.7 shots per second (1 / 0.15).
        /// </summary>
        [SerializeField, Min(0.15f)] private float attackCooldown = 1.2f;
        [SerializeField] private DamageType damageType = DamageType.Pierce;
        [SerializeField] private ArmorType armorType = ArmorType.Fortified;
        [SerializeField, Min(1f)] private float maxHealth = 600f;
        [SerializeField, Min(0f)] private float armor = 2f;
        /// <summary>
        /// Defaults to 0, so a definition has no splash area unless one is set.
        /// </summary>
        [SerializeField, Min(0f)] private float splashRadius;

        [Header("Aura")]
        [SerializeField, Min(0.1f)] private float auraRefreshInterval = 0.5f;
        /// <summary>
        /// With the defaults an effect lasts 1 second against a 0.5-second refresh, so an effect
        /// renewed at each refresh would not lapse in between; UnitStatusController restarts its
        /// timer on every application.
        /// </summary>
        [SerializeField, Min(0.1f)] private float auraEffectDuration = 1f;
        /// <summary>
        /// Both multipliers are bounded to 0.05–1, so at most they leave the value unchanged at 1;
        /// UnitStatusController also reads an expired effect as 1.
        /// </summary>
        [SerializeField, Range(0.05f, 1f)] private float slowMultiplier = 0.6f;
        [SerializeField, Range(0.05f, 1f)] private float enemyDamageMultiplier = 0.8f;

        [Header("Projectile")]
        [SerializeField] private GameObject projectilePrefab;
        /// <summary>
        /// The default matches ProjectileProfile's tower origin offset of (0, 4, 0).
        /// </summary>
        [SerializeField] private Vector3 projectileOriginOffset = new Vector3(0f, 4f, 0f);
        [SerializeField] private Vector3 projectileEulerOffset;
        [SerializeField, Min(0.1f)] private float projectileSpeed = 20f;
        [SerializeField, Min(0.01f)] private float projectileScaleMultiplier = 1f;
        [SerializeField] private float projectileTargetHeight = 0.5f;

        public string Id => id;
        public string DisplayName => displayName;
        public Sprite Icon => icon;
        public int GoldCost => goldCost;
        public float BuildSeconds => buildSeconds;
        public TowerMode Mode => mode;
        public float Range => range;
        public float Damage => damage;
        public float AttackCooldown => attackCooldown;
        public DamageType DamageType => damageType;
        public ArmorType ArmorType => armorType;
        public float MaxHealth => maxHealth;
        public float Armor => armor;
        public float SplashRadius => splashRadius;
        public float AuraRefreshInterval => auraRefreshInterval;
        public float AuraEffectDuration => auraEffectDuration;
        public float SlowMultiplier => slowMultiplier;
        public float EnemyDamageMultiplier => enemyDamageMultiplier;
        public GameObject ProjectilePrefab => projectilePrefab;
        public Vector3 ProjectileOriginOffset => projectileOriginOffset;
        public Vector3 ProjectileEulerOffset => projectileEulerOffset;
        public float ProjectileSpeed => projectileSpeed;
        public float ProjectileScaleMultiplier => projectileScaleMultiplier;
        public float ProjectileTargetHeight => projectileTargetHeight;
    }
}
