using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Creates units at the start of their team's lane from the catalog prefab; the player's units
    /// get the forge upgrades as spawn modifiers.
    /// </summary>
    public sealed class UnitSpawner : MonoBehaviour
    {
        private const float HealthBarHeight = 2.5f;
        private const float HealthBarWidth = 1.2f;
        private const float HealthBarThickness = 0.16f;

        private int _spawnCount;

        /// <summary>
        /// Returns null when the lane, the catalog entry or its prefab is missing. Each unit gets a
        /// unique name, "&lt;unit id&gt; &lt;team&gt; #&lt;n&gt;".
        /// </summary>
        public UnitActor Spawn(UnitDefinition unit, Team team, LaneId lane)
        {
            LanePath path = FindLane(lane);
            GameContentCatalog.UnitContentEntry entry = GameContext.Content != null ? GameContext.Content.FindUnit(unit) : null;
            if (path == null || entry == null || entry.Prefab == null)
            {
                return null;
            }

            // Units appear on their team's first waypoint, facing the next one.
            Vector3 position = path.GetPoint(0, team);
            Vector3 heading = path.GetPoint(1, team) - position;
            heading.y = 0f;
            Quaternion rotation = heading.sqrMagnitude > 0.001f ? Quaternion.LookRotation(heading, Vector3.up) : Quaternion.identity;
            GameObject instance = Instantiate(entry.Prefab, position, rotation);
            _spawnCount++;
            instance.name = $"{unit.Id} {team} #{_spawnCount}";

            // The required agent, entity, status and animation driver come with the actor.
            UnitActor actor = instance.GetComponent<UnitActor>();
            if (actor == null)
            {
                actor = instance.AddComponent<UnitActor>();
            }

            // Animation events are received on the object that carries the Animator.
            Animator animator = instance.GetComponentInChildren<Animator>(true);
            UnitAnimationEvents animationEvents = null;
            if (animator != null)
            {
                animationEvents = animator.GetComponent<UnitAnimationEvents>();
                if (animationEvents == null)
                {
                    animationEvents = animator.gameObject.AddComponent<UnitAnimationEvents>();
                }
            }

            actor.Initialize(
                unit,
                entry,
                team,
                path,
                GetModifiers(unit.Role, team),
                animator,
                animationEvents,
                instance.transform.Find("ProjectileAnchor"),
                instance.transform.Find("VfxAnchor"));

            UnitWorldHealthBar healthBar = instance.GetComponent<UnitWorldHealthBar>();
            if (healthBar == null)
            {
                healthBar = instance.AddComponent<UnitWorldHealthBar>();
            }

            healthBar.Initialize(actor.Entity, team, HealthBarHeight, HealthBarWidth, HealthBarThickness);
            return actor;
        }

        private static LanePath FindLane(LaneId lane)
        {
            LanePath[] paths = FindObjectsByType<LanePath>(FindObjectsSortMode.None);
            for (int i = 0; i < paths.Length; i++)
            {
                if (paths[i].LaneId == lane)
                {
                    return paths[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Only the player has forge upgrades; move speed is never upgraded.
        /// </summary>
        private static UnitStatModifiers GetModifiers(UnitRole role, Team team)
        {
            UnitStatModifiers modifiers = UnitStatModifiers.Identity;
            UpgradeService upgrades = GameContext.Upgrades;
            if (team != Team.Player || upgrades == null)
            {
                return modifiers;
            }

            modifiers.DamageMultiplier = upgrades.GetUnitDamageMultiplier(role);
            modifiers.HealthMultiplier = upgrades.GetUnitHealthMultiplier(role);
            modifiers.RangeMultiplier = upgrades.GetUnitRangeMultiplier(role);
            modifiers.HealMultiplier = upgrades.GetUnitHealMultiplier(role);
            return modifiers;
        }
    }
}
