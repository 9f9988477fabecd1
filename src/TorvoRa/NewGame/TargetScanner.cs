using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Target queries over the active combat entities. One list is reused for every query, so the
    /// scanner allocates nothing; it is only called from Update on the main thread. Distances are
    /// measured on the XZ plane to each entity's closest point, as the callers' range checks do.
    /// </summary>
    public static class TargetScanner
    {
        private static readonly List<CombatEntity> Candidates = new List<CombatEntity>();

        public static bool IsCombatTargetCategory(TargetCategory category)
        {
            return category == TargetCategory.Unit
                || category == TargetCategory.Tower
                || category == TargetCategory.Base
                || category == TargetCategory.Altar;
        }

        /// <summary>
        /// Towers shoot only units: the nearest live, targetable enemy unit within range.
        /// </summary>
        public static CombatEntity FindBestEnemyUnit(Vector3 origin, float range, Team team)
        {
            return FindNearestEnemy(origin, range, team, false);
        }

        /// <summary>
        /// Enemy units within radius come first; without one, the nearest enemy tower or core within
        /// structureRadius. Siege units look at structures first and fall back to units.
        /// </summary>
        public static CombatEntity FindBestEnemy(Vector3 origin, float radius, Team team, UnitRole role, LanePath lane, float structureRadius)
        {
            if (role == UnitRole.Siege)
            {
                var structure = FindNearestEnemy(origin, structureRadius, team, true);
                return structure != null ? structure : FindNearestEnemy(origin, radius, team, false);
            }

            var unit = FindNearestEnemy(origin, radius, team, false);
            return unit != null ? unit : FindNearestEnemy(origin, structureRadius, team, true);
        }

        public static CombatEntity FindImmediateEnemyUnit(Vector3 origin, float radius, Team team, LanePath lane)
        {
            return FindNearestEnemy(origin, radius, team, false);
        }

        /// <summary>
        /// The live ally unit with the lowest health share below full; entities that cannot be healed
        /// are skipped.
        /// </summary>
        public static CombatEntity FindMostWoundedAlly(Vector3 origin, float radius, Team team)
        {
            CombatEntity.CollectActive(Candidates);
            CombatEntity best = null;
            var bestShare = 1f;
            for (var i = 0; i < Candidates.Count; i++)
            {
                var entity = Candidates[i];
                if (entity.Team != team || entity.Category != TargetCategory.Unit) continue;
                if (!entity.IsAlive || !entity.CanTakeDamage || entity.HealthNormalized >= bestShare) continue;
                if (HorizontalDistance(origin, entity.GetClosestPoint(origin)) > radius) continue;
                best = entity;
                bestShare = entity.HealthNormalized;
            }

            return best;
        }

        private static CombatEntity FindNearestEnemy(Vector3 origin, float radius, Team team, bool structures)
        {
            CombatEntity.CollectActive(Candidates);
            CombatEntity best = null;
            var bestDistance = radius;
            for (var i = 0; i < Candidates.Count; i++)
            {
                var entity = Candidates[i];
                if (entity.Team == team || entity.Team == Team.Neutral || !entity.IsAlive || !entity.IsTargetable) continue;
                var isUnit = entity.Category == TargetCategory.Unit;
                if (structures == isUnit || !IsCombatTargetCategory(entity.Category)) continue;
                var distance = HorizontalDistance(origin, entity.GetClosestPoint(origin));
                if (distance > bestDistance) continue;
                best = entity;
                bestDistance = distance;
            }

            return best;
        }

        private static float HorizontalDistance(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }
    }
}
