/*
 * Keeps the health, armor and team of one combat unit and works out the damage and healing it
 * takes. A static set holds every enabled entity, so other systems can copy the current roster
 * with CollectActive. Initialize must run first, because it sets the stats and fires the first
 * HealthChanged. TakeDamage scales a hit by a damage-type versus armor-type table and subtracts
 * flat armor. It then raises Damaged, then HealthChanged, and then Died if health reaches zero.
 * The collider helpers give targeting points on the unit's body.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class CombatEntity : MonoBehaviour
    {
        /// <summary>
        /// One set is shared by all instances and scenes. An entity joins it in OnEnable or
        /// Initialize and leaves it in OnDisable.
        /// </summary>
        private static readonly HashSet<CombatEntity> ActiveRegistry = new();

        /// <summary>
        /// Runs at startup before any scene loads, so the static set starts empty even when the
        /// editor keeps static state between play sessions.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetRegistry()
        {
            ActiveRegistry.Clear();
        }

        private void OnEnable()
        {
            ActiveRegistry.Add(this);
        }

        private void OnDisable()
        {
            ActiveRegistry.Remove(this);
        }

        /// <summary>
        /// Refills the caller's list instead of allocating a new one, and ignores a null list. Each
        /// entry is checked for a destroyed object and for being active in the hierarchy before it
        /// is copied. The order follows the hash set.
        /// </summary>
        public static void CollectActive(List<CombatEntity> target)
        {
            if (target == null)
            {
                return;
            }

            target.Clear();
            foreach (var entity in ActiveRegistry)
            {
                if (entity != null && entity.gameObject.activeInHierarchy)
                {
                    target.Add(entity);
                }
            }
        }
        public Team Team { get; private set; }
        public TargetCategory Category { get; private set; }
        public float MaxHealth { get; private set; } = 1f;
        public float CurrentHealth { get; private set; } = 1f;
        public float Armor { get; private set; }
        public ArmorType ArmorType { get; private set; }
        public bool IsAlive { get; private set; } = true;
        public bool IsTargetable { get; private set; } = true;
        public bool CanTakeDamage { get; private set; } = true;
        /// <summary>
        /// The guard returns 0 for a non-positive maximum. Initialize and SetMaxHealth never set
        /// one, because both raise it to at least 1.
        /// </summary>
        public float HealthNormalized => MaxHealth <= 0f ? 0f : CurrentHealth / MaxHealth;

        /// <summary>
        /// Includes inactive children, so a collider that is enabled later is already cached. Call
        /// RefreshTargetColliders again after adding or removing colliders.
        /// </summary>
        private Collider[] _targetColliders = System.Array.Empty<Collider>();

        /// <summary>
        /// Damaged reports the damage actually applied after armor, not the amount in DamageInfo.
        /// </summary>
        public event System.Action<CombatEntity, float, float> HealthChanged;
        public event System.Action<CombatEntity, DamageInfo, float> Damaged;
        public event System.Action<CombatEntity> Died;

        /// <summary>
        /// Restores full health and the alive state, so calling it again also revives a dead
        /// entity. The registry add covers a call made before OnEnable; the set ignores duplicates.
        /// </summary>
        public void Initialize(
            Team team,
            TargetCategory category,
            float maxHealth,
            float armor,
            ArmorType armorType,
            bool isTargetable = true,
            bool canTakeDamage = true)
        {
            Team = team;
            Category = category;
            MaxHealth = Mathf.Max(1f, maxHealth);
            CurrentHealth = MaxHealth;
            Armor = Mathf.Max(0f, armor);
            ArmorType = armorType;
            IsAlive = true;
            IsTargetable = isTargetable;
            CanTakeDamage = canTakeDamage;
            ActiveRegistry.Add(this);
            RefreshTargetColliders();
            HealthChanged?.Invoke(this, CurrentHealth, MaxHealth);
        }

        public void SetCombatFlags(bool isTargetable, bool canTakeDamage)
        {
            IsTargetable = isTargetable;
            CanTakeDamage = canTakeDamage;
        }

        /// <summary>
        /// With 80 of 100 health, raising the maximum to 150 gives 80 + 50 = 130, while lowering it
        /// to 60 gives 60. A change within float tolerance fires no HealthChanged.
        /// </summary>
        public void SetMaxHealth(float newMaxHealth, bool addNewHealthToCurrent = true)
        {
            var oldMaxHealth = MaxHealth;
            var clampedMaxHealth = Mathf.Max(1f, newMaxHealth);
            if (Mathf.Approximately(oldMaxHealth, clampedMaxHealth))
            {
                return;
            }

            MaxHealth = clampedMaxHealth;
            if (addNewHealthToCurrent && clampedMaxHealth > oldMaxHealth)
            {
                CurrentHealth = Mathf.Min(clampedMaxHealth, CurrentHealth + (clampedMaxHealth - oldMaxHealth));
            }
            else
            {
                CurrentHealth = Mathf.Min(CurrentHealth, clampedMaxHealth);
            }

            HealthChanged?.Invoke(this, CurrentHealth, MaxHealth);
        }

        public void RefreshTargetColliders()
        {
            _targetColliders = GetComponentsInChildren<Collider>(true);
        }

        /// <summary>
        /// Closest point on any active, non-trigger collider — no up offset.
        /// Falls back to transform.position if no such collider exists.
        /// </summary>
        public Vector3 GetClosestPoint(Vector3 fromPosition)
        {
            // The transform position is returned only when no enabled non-trigger collider exists.
            // The found flag lets the first usable collider replace it even when that collider is
            // farther away.
            if (_targetColliders == null || _targetColliders.Length == 0)
                RefreshTargetColliders();

            var best = transform.position;
            var bestSqrDist = (best - fromPosition).sqrMagnitude;
            var found = false;

            for (var i = 0; i < _targetColliders.Length; i++)
            {
                var col = _targetColliders[i];
                if (col == null || !col.enabled || col.isTrigger)
                    continue;

                var point = col.ClosestPoint(fromPosition);
                var sqrDist = (point - fromPosition).sqrMagnitude;
                if (!found || sqrDist < bestSqrDist)
                {
                    found = true;
                    bestSqrDist = sqrDist;
                    best = point;
                }
            }

            return best;
        }

        /// <summary>
        /// X and Z come from the closest point, but heightOffset has two meanings. With collider
        /// bounds it is a fraction from 0 to 1 of their combined height. Without bounds it is a
        /// rise in world units, floored at 0.
        /// </summary>
        public Vector3 GetAimPoint(Vector3 fromPosition, float heightOffset)
        {
            var aimPoint = GetClosestPoint(fromPosition);

            if (_targetColliders == null || _targetColliders.Length == 0)
                return aimPoint + Vector3.up * Mathf.Max(0f, heightOffset);

            var hasBounds = false;
            var minY = 0f;
            var maxY = 0f;

            for (var i = 0; i < _targetColliders.Length; i++)
            {
                var col = _targetColliders[i];
                if (col == null || !col.enabled || col.isTrigger)
                    continue;

                var b = col.bounds;
                if (!hasBounds)
                {
                    minY = b.min.y;
                    maxY = b.max.y;
                    hasBounds = true;
                }
                else
                {
                    minY = Mathf.Min(minY, b.min.y);
                    maxY = Mathf.Max(maxY, b.max.y);
                }
            }

            if (!hasBounds)
                return aimPoint + Vector3.up * Mathf.Max(0f, heightOffset);

            // For bounds from y 0 to 2 and heightOffset 0.5, the aim height is 1. An offset above
            // 1 clamps to the top.
            aimPoint.y = Mathf.Lerp(minY, maxY, Mathf.Clamp01(heightOffset));
            return aimPoint;
        }

        /// <summary>
        /// Returns 0 when the entity is dead or immune, when the amount is not positive, or when
        /// the source team matches.
        /// </summary>
        public float TakeDamage(DamageInfo info)
        {
            if (!IsAlive || !CanTakeDamage || info.Amount <= 0f || info.SourceTeam == Team)
            {
                return 0f;
            }

            var multiplier = GetDamageMultiplier(info.DamageType, ArmorType);
            // Every accepted hit deals at least 1. 10 Pierce against Unarmored with armor 3 gives
            // 10 × 1.5 − 3 = 12. Against Fortified it gives 10 × 0.35 − 3 = 0.5, which becomes 1.
            var appliedDamage = Mathf.Max(1f, info.Amount * multiplier - Armor);
            CurrentHealth = Mathf.Max(0f, CurrentHealth - appliedDamage);

            Damaged?.Invoke(this, info, appliedDamage);
            HealthChanged?.Invoke(this, CurrentHealth, MaxHealth);

            // After death both TakeDamage and Heal return 0; only Initialize makes the entity
            // alive again.
            if (CurrentHealth <= 0f)
            {
                IsAlive = false;
                IsTargetable = false;
                Died?.Invoke(this);
            }

            return appliedDamage;
        }

        /// <summary>
        /// Returns the health actually gained, capped at the maximum. Healing is also refused while
        /// CanTakeDamage is false.
        /// </summary>
        public float Heal(float amount)
        {
            if (!IsAlive || !CanTakeDamage || amount <= 0f || CurrentHealth >= MaxHealth)
            {
                return 0f;
            }

            var previousHealth = CurrentHealth;
            CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + amount);
            var healedAmount = CurrentHealth - previousHealth;
            HealthChanged?.Invoke(this, CurrentHealth, MaxHealth);
            return healedAmount;
        }

        public void SetTeam(Team team)
        {
            Team = team;
        }

        /// <summary>
        /// Any pairing that is not listed, including unknown enum values, uses a factor of 1.
        /// </summary>
        private static float GetDamageMultiplier(DamageType damageType, ArmorType armorType)
        {
            return damageType switch
            {
                DamageType.Normal => armorType switch
                {
                    ArmorType.Heavy => 1f,
                    ArmorType.Medium => 1.5f,
                    ArmorType.Unarmored => 1f,
                    ArmorType.Fortified => 0.7f,
                    _ => 1f,
                },
                DamageType.Pierce => armorType switch
                {
                    ArmorType.Heavy => 1f,
                    ArmorType.Medium => 0.75f,
                    ArmorType.Unarmored => 1.5f,
                    ArmorType.Fortified => 0.35f,
                    _ => 1f,
                },
                DamageType.Magic => armorType switch
                {
                    ArmorType.Heavy => 2f,
                    ArmorType.Medium => 0.75f,
                    ArmorType.Unarmored => 1f,
                    ArmorType.Fortified => 0.35f,
                    _ => 1f,
                },
                DamageType.Siege => armorType switch
                {
                    ArmorType.Heavy => 1f,
                    ArmorType.Medium => 0.5f,
                    ArmorType.Unarmored => 1.5f,
                    ArmorType.Fortified => 1.5f,
                    _ => 1f,
                },
                _ => 1f,
            };
        }
    }
}
