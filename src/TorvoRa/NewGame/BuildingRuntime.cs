/*
 * Tracks each placed building's team, level and combat entity, and keeps one static set of live
 * buildings that the static queries scan to answer, per team, whether a kind is built, its highest
 * level and the best barracks tier. Initialize sets up health, registers the instance, adds a
 * player-only contribution to GameContext.Followers, fits a trigger hitbox around the visible
 * meshes and attaches world controls to non-decorative player buildings. Upgrades spend gold
 * through GameContext.Economy for the player or a passed economy for the enemy, then raise
 * LevelChanged and BuildingRosterChanged. OnDestroy removes the contribution and the registry
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class BuildingRuntime : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance of both teams: RegisterBuilding adds to it, UnregisterBuilding
        /// removes from it, and ResetRegistry empties it.
        /// </summary>
        private static readonly HashSet<BuildingRuntime> ActiveBuildings = new();
        private ConstructionSlot _slot;
        /// <summary>
        /// True only while the current Level's contribution sits in GameContext.Followers; it
        /// blocks a second add or remove and tells TryUpgrade whether to shift the contribution to
        /// the new level.
        /// </summary>
        private bool _contributionApplied;
        /// <summary>
        /// Keeps RegisterBuilding and UnregisterBuilding from firing BuildingRosterChanged twice
        /// for the same instance.
        /// </summary>
        private bool _registered;
        public BuildingDefinition Definition { get; private set; }
        public CombatEntity Entity { get; private set; }
        public Team Team { get; private set; }
        public int Level { get; private set; } = 1;
        /// <summary>
        /// Price of going from the current level to the next one; 0 when there is no definition.
        /// </summary>
        public int NextUpgradeCost => Definition != null ? Definition.GetUpgradeCost(Level) : 0;
        /// <summary>
        /// The forge is excluded because TryUpgrade refuses forge upgrades outright.
        /// </summary>
        public bool CanUpgrade => Definition != null && Definition.Kind != BuildingKind.Forge && Level < Definition.MaxLevel;

        public event System.Action<BuildingRuntime> LevelChanged;

        public static event System.Action<BuildingRuntime> BuildingSelected;
        public static event System.Action BuildingRosterChanged;

        /// <summary>
        /// Per-instance _registered flags are left set, so calling Initialize again on a surviving
        /// instance does not add it back to the emptied set.
        /// </summary>
        public static void ResetRegistry()
        {
            ActiveBuildings.Clear();
            BuildingRosterChanged?.Invoke();
        }

        /// <summary>
        /// Level is forced back to 1. Registration comes before ApplyContribution, and both are
        /// guarded by flags, so a repeated call neither duplicates the set entry nor adds the
        /// contribution twice.
        /// </summary>
        public void Initialize(BuildingDefinition definition, GameContentCatalog.BuildingContentEntry content, Team team, ConstructionSlot slot)
        {
            Definition = definition;
            _slot = slot;
            Team = team;
            Level = 1;
            Entity = GetComponent<CombatEntity>();
            if (Entity != null)
            {
                // Health has a floor of 1, so a null definition or a MaxHealth of 0.5 still gives
                // a living entity with 1 point.
                Entity.Initialize(team, TargetCategory.Building, Mathf.Max(1f, definition != null ? definition.MaxHealth : 1f), 0f, ArmorType.Fortified, false, false);
            }
            RegisterBuilding();
            ApplyContribution();
            EnsureInteractionHitbox();
            // Only non-decorative player buildings get world controls; an existing component is
            // reused, so repeated Initialize calls do not stack them.
            if (team == Team.Player && definition != null && definition.Kind != BuildingKind.Decorative)
            {
                var controls = gameObject.GetComponent<BuildingWorldControls>();
                if (controls == null)
                {
                    controls = gameObject.AddComponent<BuildingWorldControls>();
                }

                controls.Initialize(this);
            }
        }

        /// <summary>
        /// The hitbox lives on a named child, and that child is looked up first, so repeated calls
        /// resize one hitbox instead of creating more.
        /// </summary>
        public void EnsureInteractionHitbox()
        {
            var existing = transform.Find("BuildingInteractionHitbox");
            GameObject hitboxObject;
            if (existing == null)
            {
                hitboxObject = new GameObject("BuildingInteractionHitbox");
                hitboxObject.transform.SetParent(transform, false);
            }
            else
            {
                hitboxObject = existing.gameObject;
            }

            var collider = hitboxObject.GetComponent<BoxCollider>();
            if (collider == null)
            {
                collider = hitboxObject.AddComponent<BoxCollider>();
            }

            collider.isTrigger = true;
            var localBounds = CalculateLocalVisualBounds();
            hitboxObject.transform.localPosition = localBounds.center;
            hitboxObject.transform.localRotation = Quaternion.identity;
            hitboxObject.transform.localScale = Vector3.one;
            collider.center = Vector3.zero;
            // Each axis gets 0.8 of padding and a floor of 2.4: a visual width of 1.0 gives 2.4,
            // while 3.0 gives 3.8.
            collider.size = new Vector3(
                Mathf.Max(2.4f, localBounds.size.x + 0.8f),
                Mathf.Max(2.4f, localBounds.size.y + 0.8f),
                Mathf.Max(2.4f, localBounds.size.z + 0.8f));
        }

        /// <summary>
        /// Renderer bounds are world-space, axis-aligned boxes. Moving all eight corners of each
        /// box into local space and encapsulating them gives a local box that still holds the mesh
        /// when the building is rotated or scaled. Disabled renderers and those under a Canvas are
        /// skipped.
        /// </summary>
        private Bounds CalculateLocalVisualBounds()
        {
            var renderers = GetComponentsInChildren<Renderer>(true);
            var hasBounds = false;
            // Placeholder only; it is replaced by the first corner once any renderer qualifies.
            var combined = new Bounds(Vector3.zero, Vector3.one * 3f);
            for (var i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (renderer == null || !renderer.enabled || renderer.GetComponentInParent<Canvas>() != null)
                {
                    continue;
                }

                var bounds = renderer.bounds;
                var min = bounds.min;
                var max = bounds.max;
                // Bits 0, 1 and 2 of the corner index pick min or max on x, y and z: corner 5
                // (binary 101) gives max.x, min.y, max.z.
                for (var corner = 0; corner < 8; corner++)
                {
                    var worldCorner = new Vector3(
                        ((corner & 1) == 0) ? min.x : max.x,
                        ((corner & 2) == 0) ? min.y : max.y,
                        ((corner & 4) == 0) ? min.z : max.z);
                    var localCorner = transform.InverseTransformPoint(worldCorner);
                    if (!hasBounds)
                    {
                        combined = new Bounds(localCorner, Vector3.zero);
                        hasBounds = true;
                    }
                    else
                    {
                        combined.Encapsulate(localCorner);
                    }
                }
            }

            if (!hasBounds)
            {
                // Without renderers, the fallback is a 3-unit cube whose base sits at the local
                // origin.
                return new Bounds(Vector3.up * 1.5f, Vector3.one * 3f);
            }

            return combined;
        }

        /// <summary>
        /// Player-only path. The checks run in order and the first failure sets reason and returns
        /// false. A missing economy counts as lacking gold, and gold is spent before Level changes.
        /// </summary>
        public bool TryUpgrade(out string reason)
        {
            reason = string.Empty;
            if (Definition == null || Team != Team.Player)
            {
                reason = "Здание недоступно";
                return false;
            }
            if (Definition.Kind == BuildingKind.Forge)
            {
                reason = "Кузница улучшает армию через отдельные исследования";
                return false;
            }
            if (Level >= Definition.MaxLevel)
            {
                reason = "Максимальный уровень";
                return false;
            }
            var cost = Definition.GetUpgradeCost(Level);
            if (GameContext.Economy == null || !GameContext.Economy.TrySpend(cost))
            {
                reason = "Не хватает золота";
                return false;
            }

            var previousLevel = Level;
            Level++;
            // The previous and new levels are both passed so the follower system can swap one
            // level's values for the other's. This is skipped when no contribution was ever added,
            // so totals stay consistent.
            if (_contributionApplied && GameContext.Followers != null)
            {
                GameContext.Followers.ChangeBuildingContribution(Definition, previousLevel, Level);
            }
            LevelChanged?.Invoke(this);
            BuildingRosterChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Enemy-only path that spends from the given economy. It never touches follower
        /// contribution, because ApplyContribution only runs for player buildings. The forge and
        /// max-level cases share one reason.
        /// </summary>
        public bool TryUpgradeForAi(IConstructionEconomy economy, out string reason)
        {
            reason = string.Empty;
            if (Definition == null || Team != Team.Enemy || economy == null)
            {
                reason = "Улучшение ИИ недоступно";
                return false;
            }
            if (Definition.Kind == BuildingKind.Forge || Level >= Definition.MaxLevel)
            {
                reason = "Достигнут максимальный уровень";
                return false;
            }
            var cost = Definition.GetUpgradeCost(Level);
            if (!economy.TrySpendConstructionGold(cost))
            {
                reason = "ИИ не хватает золота на улучшение";
                return false;
            }
            Level++;
            LevelChanged?.Invoke(this);
            BuildingRosterChanged?.Invoke();
            return true;
        }

        public void RequestSelection()
        {
            if (Team == Team.Player)
            {
                BuildingSelected?.Invoke(this);
            }
        }

        /// <summary>
        /// Falls back to 4 gold per tick and 5% when GameContext.Balance is null; the trainer bonus
        /// is a fraction times 100, printed with no decimals, so 0.05 shows as 5.
        /// </summary>
        public string GetEffectSummary()
        {
            if (Definition == null)
            {
                return string.Empty;
            }
            switch (Definition.Kind)
            {
                case BuildingKind.Mine:
                    return $"Мест добытчиков: {Definition.GetMinerSlots(Level)}\nКаждый добытчик: +{(GameContext.Balance != null ? GameContext.Balance.MinerGoldPerTick : 4)} золота за тик";
                case BuildingKind.Barracks:
                    return $"Мест жрецов: {Definition.GetTrainerSlots(Level)}\nТир армии: {Definition.GetBarracksTier(Level)}\nКаждый жрец ускоряет волну на {(GameContext.Balance != null ? GameContext.Balance.TrainerSpeedBonusPerFollower * 100f : 5f):0}%";
                case BuildingKind.Forge:
                    return "4 ветки: оружие, доспехи, механизмы, обучение священников";
                case BuildingKind.FollowersHouse:
                    return $"Вместимость: +{Definition.GetFollowerCapacityBonus(Level)}\nРост за тик: +{Definition.GetFollowerGrowthBonus(Level)}";
                default:
                    return Definition.Description;
            }
        }

        public static bool IsBuilt(BuildingKind kind)
        {
            return IsBuilt(kind, Team.Player);
        }

        public static bool IsBuilt(BuildingKind kind, Team team)
        {
            foreach (var runtime in ActiveBuildings)
            {
                if (IsActiveBuilding(runtime, kind, team))
                {
                    return true;
                }
            }
            return false;
        }

        public static int GetHighestLevel(BuildingKind kind)
        {
            return GetHighestLevel(kind, Team.Player);
        }

        /// <summary>
        /// Returns 0 when no matching building is active; mines at levels 2 and 3 give 3.
        /// </summary>
        public static int GetHighestLevel(BuildingKind kind, Team team)
        {
            var result = 0;
            foreach (var runtime in ActiveBuildings)
            {
                if (IsActiveBuilding(runtime, kind, team))
                {
                    result = Mathf.Max(result, runtime.Level);
                }
            }
            return result;
        }

        public static int GetBarracksTier()
        {
            return GetBarracksTier(Team.Player);
        }

        /// <summary>
        /// Takes the largest tier that any active barracks reaches at its own level, or 0 if there
        /// are none.
        /// </summary>
        public static int GetBarracksTier(Team team)
        {
            var result = 0;
            foreach (var runtime in ActiveBuildings)
            {
                if (IsActiveBuilding(runtime, BuildingKind.Barracks, team))
                {
                    result = Mathf.Max(result, runtime.Definition.GetBarracksTier(runtime.Level));
                }
            }
            return result;
        }

        /// <summary>
        /// Disabled or inactive buildings stay in the set but are ignored here, so hiding a
        /// building makes it count as not built without unregistering it.
        /// </summary>
        private static bool IsActiveBuilding(BuildingRuntime runtime, BuildingKind kind, Team team)
        {
            return runtime != null
                && runtime.isActiveAndEnabled
                && runtime.gameObject.activeInHierarchy
                && runtime.Definition != null
                && runtime.Team == team
                && runtime.Definition.Kind == kind;
        }

        /// <summary>
        /// Fallback click path: it yields when the click was already consumed this frame or a
        /// BuildingPointerInput exists in the scene. It consumes the click after selecting, so
        /// ConstructionSlot.OnMouseDown ignores the same click.
        /// </summary>
        private void OnMouseDown()
        {
            if (PointerInputUtility.IsWorldClickConsumedThisFrame
                || FindFirstObjectByType<BuildingPointerInput>() != null)
            {
                return;
            }
            RequestSelection();
            PointerInputUtility.ConsumeWorldClick();
        }

        private void ApplyContribution()
        {
            if (_contributionApplied || Team != Team.Player || Definition == null || GameContext.Followers == null)
            {
                return;
            }
            GameContext.Followers.AddBuildingContribution(Definition, Level);
            _contributionApplied = true;
        }

        /// <summary>
        /// The flag is cleared before the call, and the current Level is passed, which matches the
        /// level last given to Add or ChangeBuildingContribution.
        /// </summary>
        private void RemoveContribution()
        {
            if (!_contributionApplied)
            {
                return;
            }
            _contributionApplied = false;
            GameContext.Followers?.RemoveBuildingContribution(Definition, Level);
        }

        private void RegisterBuilding()
        {
            if (_registered)
            {
                return;
            }
            _registered = true;
            ActiveBuildings.Add(this);
            BuildingRosterChanged?.Invoke();
        }

        private void UnregisterBuilding()
        {
            if (!_registered)
            {
                return;
            }
            _registered = false;
            ActiveBuildings.Remove(this);
            BuildingRosterChanged?.Invoke();
        }

        /// <summary>
        /// Both undo steps are guarded by flags, so destroying a building that was never
        /// initialized does nothing.
        /// </summary>
        private void OnDestroy()
        {
            RemoveContribution();
            UnregisterBuilding();
        }
    }
}
