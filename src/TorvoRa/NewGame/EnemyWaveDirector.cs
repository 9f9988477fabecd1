/*
 * Runs the enemy side's economy and purchasing AI. Update ticks gold income and follower growth on
 * timers. On each decision tick it rescans enemy buildings to set how many followers mine or
 * train. It then buys permanent per-lane unit slots and may start a priority building, a tower or
 * an upgrade. SpawnWave turns the bought rosters into role-ordered unit lists and hands each
 * lane's list to the wave spawner. The IConstructionEconomy members let build calls that receive
 * this director charge gold and lock workers against its own pools. Update and SpawnWave do
 * nothing until Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class EnemyWaveDirector : MonoBehaviour, IConstructionEconomy
    {
        /// <summary>
        /// One tuning set per difficulty. Initialize picks hard for EnemyDifficulty.Hard and easy
        /// for any other value. The Range(0,1) fields are probabilities compared against a
        /// NextDouble roll.
        /// </summary>
        [Serializable]
        private sealed class DifficultyTuning
        {
            /// <summary>
            /// Seconds between strategic decisions; Update also floors it at 0.5.
            /// </summary>
            [Min(0.5f)] public float DecisionInterval = 4f;
            [Min(0.1f)] public float IncomeMultiplier = 1f;
            /// <summary>
            /// Gold kept back after most purchases; GetAdaptiveReserve lowers it early in the
            /// match.
            /// </summary>
            [Min(0)] public int GoldReserve = 45;
            /// <summary>
            /// Cap on total purchased units in one lane, checked in BuyPermanentRosterSlots.
            /// </summary>
            [Min(1)] public int MaxRosterSlotsPerLane = 4;
            /// <summary>
            /// Followers requested per construction, further limited by AvailableFollowers at build
            /// time.
            /// </summary>
            [Range(1, 3)] public int ConstructionWorkers = 1;
            /// <summary>
            /// Number of purchase attempts per BuyPermanentRosterSlots call; the first failed
            /// attempt ends the call.
            /// </summary>
            [Range(1, 4)] public int PurchasesPerDecision = 1;
            /// <summary>
            /// Chance per decision of trying a tower, rolled only when no priority building was
            /// started that decision.
            /// </summary>
            [Range(0f, 1f)] public float TowerAggression = 0.45f;
            /// <summary>
            /// Chance that a purchase goes to the lane where the player's roster leads this one by
            /// the most.
            /// </summary>
            [Range(0f, 1f)] public float CounterPlayerLanes = 0.25f;
            /// <summary>
            /// Chance per decision of trying one building upgrade.
            /// </summary>
            [Range(0f, 1f)] public float UpgradeAggression = 0.25f;
        }

        [SerializeField] private EnemyWaveProfile profile;
        /// <summary>
        /// Zero gives a time-seeded generator; any other value gives a fixed seed, so the same
        /// sequence of rolls each match.
        /// </summary>
        [SerializeField] private int randomSeed = 12345;

        [Header("Difficulty")]
        [SerializeField] private DifficultyTuning easy = new()
        {
            DecisionInterval = 5f,
            IncomeMultiplier = 0.9f,
            GoldReserve = 70,
            MaxRosterSlotsPerLane = 4,
            ConstructionWorkers = 1,
            PurchasesPerDecision = 1,
            TowerAggression = 0.30f,
            CounterPlayerLanes = 0.15f,
            UpgradeAggression = 0.18f,
        };
        /// <summary>
        /// Hard decides every 2.2 s instead of 5 s, keeps a 30 instead of 70 gold reserve, and
        /// makes two purchases and uses two builders per decision.
        /// </summary>
        [SerializeField] private DifficultyTuning hard = new()
        {
            DecisionInterval = 2.2f,
            IncomeMultiplier = 1.15f,
            GoldReserve = 30,
            MaxRosterSlotsPerLane = 7,
            ConstructionWorkers = 2,
            PurchasesPerDecision = 2,
            TowerAggression = 0.72f,
            CounterPlayerLanes = 0.80f,
            UpgradeAggression = 0.55f,
        };

        /// <summary>
        /// Per lane, how many of each unit definition has been bought. Counts only grow, and every
        /// wave respawns the whole roster. Lookups by lane index this map directly, so each lane
        /// used must have an entry here.
        /// </summary>
        private readonly Dictionary<LaneId, Dictionary<UnitDefinition, int>> _rosters = new()
        {
            { LaneId.Top, new Dictionary<UnitDefinition, int>() },
            { LaneId.Mid, new Dictionary<UnitDefinition, int>() },
            { LaneId.Bottom, new Dictionary<UnitDefinition, int>() }
        };
        /// <summary>
        /// Created in Initialize; every random choice in the class draws from this one generator.
        /// </summary>
        private System.Random _random;
        private DifficultyTuning _tuning;
        /// <summary>
        /// Countdown in seconds to the next strategic decision.
        /// </summary>
        private float _decisionTimer;
        /// <summary>
        /// Countdown to the next income tick; refilled by adding the interval, not by resetting.
        /// </summary>
        private float _incomeTimer;
        /// <summary>
        /// Countdown to the next follower growth tick, refilled like _incomeTimer.
        /// </summary>
        private float _growthTimer;
        /// <summary>
        /// Followers not counting the outpost bonus; growth adds here.
        /// </summary>
        private int _baseFollowers;
        private int _baseCapacity;
        private int _miners;
        private int _trainers;
        /// <summary>
        /// Followers tied up in construction through TryLockConstructionWorkers. They can neither
        /// mine nor train.
        /// </summary>
        private int _buildersLocked;
        /// <summary>
        /// Building-derived slot counts and bonuses, recomputed from scratch by
        /// RefreshBuildingEconomy.
        /// </summary>
        private int _minerSlots;
        private int _trainerSlots;
        private int _buildingCapacityBonus;
        private int _growthBonus;
        private bool _initialized;

        public EnemyDifficulty Difficulty { get; private set; }
        public int Gold { get; private set; }
        /// <summary>
        /// Each enemy-owned outpost adds OutpostFollowerBonus. For example, 4 base followers and 2
        /// outposts at a bonus of 1 give 6.
        /// </summary>
        public int TotalFollowers => Mathf.Max(0, _baseFollowers + EnemyOutposts * OutpostFollowerBonus);
        /// <summary>
        /// Never below TotalFollowers, so free capacity computed as Capacity minus TotalFollowers
        /// cannot go negative.
        /// </summary>
        public int Capacity => Mathf.Max(TotalFollowers, _baseCapacity + _buildingCapacityBonus + EnemyOutposts * OutpostFollowerBonus);
        /// <summary>
        /// Followers doing nothing. For example, 6 total, 3 miners, 1 trainer and 1 builder leave
        /// 1.
        /// </summary>
        public int AvailableFollowers => Mathf.Max(0, TotalFollowers - _miners - _trainers - _buildersLocked);
        public int BarracksTier => BuildingRuntime.GetBarracksTier(Team.Enemy);
        public int EnemyOutposts => GameContext.Outposts != null ? GameContext.Outposts.EnemyOwnedCount : 0;
        /// <summary>
        /// Falls back to 1 per outpost when no balance config is loaded.
        /// </summary>
        private int OutpostFollowerBonus => GameContext.Balance != null ? GameContext.Balance.OutpostFollowerBonus : 1;

        /// <summary>
        /// Each trainer reduces the spawn delay by TrainerSpeedBonusPerFollower, capped at
        /// MaxWaveIntervalReduction and clamped to the range 0.4 to 1. For example, 3 trainers at
        /// 0.05 with a cap of 0.3 give 0.85.
        /// </summary>
        public float UnitSpawnDelayMultiplier
        {
            get
            {
                GameBalanceConfig balance = GameContext.Balance;
                if (balance == null)
                {
                    return 1f;
                }

                float reduction = Mathf.Min(balance.MaxWaveIntervalReduction, _trainers * balance.TrainerSpeedBonusPerFollower);
                return Mathf.Clamp(1f - reduction, 0.4f, 1f);
            }
        }

        /// <summary>
        /// Resets all state for a new match. Without a balance config it uses built-in defaults:
        /// 180 gold, 4 followers, capacity 8, and 5 s and 20 s timers. Starting gold is scaled by
        /// 1.05 on Hard and 0.90 otherwise, so 180 becomes 189 or 162.
        /// </summary>
        public void Initialize()
        {
            Difficulty = EnemyDifficultyPreference.Current;
            _tuning = Difficulty == EnemyDifficulty.Hard ? hard : easy;
            _random = randomSeed == 0 ? new System.Random() : new System.Random(randomSeed);
            foreach (Dictionary<UnitDefinition, int> roster in _rosters.Values)
            {
                roster.Clear();
            }

            GameBalanceConfig balance = GameContext.Balance;
            int baseGold = balance != null ? balance.StartGold : 180;
            Gold = Mathf.Max(0, Mathf.RoundToInt(baseGold * (Difficulty == EnemyDifficulty.Hard ? 1.05f : 0.90f)));
            _baseFollowers = balance != null ? balance.StartFollowers : 4;
            _baseCapacity = balance != null ? balance.StartFollowerCapacity : 8;
            _incomeTimer = balance != null ? balance.IncomeTickSeconds : 5f;
            _growthTimer = balance != null ? balance.FollowerGrowthIntervalSeconds : 20f;
            // The first decision comes half a second after the match starts running.
            _decisionTimer = 0.5f;
            _buildersLocked = 0;
            // Runs before _initialized is set, so slot counts and follower roles already reflect
            // buildings present at start.
            RefreshBuildingEconomy();
            _initialized = true;
        }

        /// <summary>
        /// All timers pause while the match is not running. The decision timer is reset rather than
        /// accumulated, so a long frame triggers at most one decision.
        /// </summary>
        private void Update()
        {
            if (!_initialized || GameContext.Match == null || !GameContext.Match.IsRunning)
            {
                return;
            }

            UpdateIncome();
            UpdateFollowerGrowth();
            _decisionTimer -= Time.deltaTime;
            if (_decisionTimer > 0f)
            {
                return;
            }

            _decisionTimer = Mathf.Max(0.5f, _tuning.DecisionInterval);
            // Rescans buildings so follower roles and reserve checks see anything finished,
            // upgraded or destroyed since the last decision.
            RefreshBuildingEconomy();
            RunStrategicDecision();
        }

        /// <summary>
        /// Pays at most one tick per frame. Adding the interval back keeps the cadence from
        /// drifting. For example, base 5, 2 miners at 2 and 1 outpost at 3 give 12, and Hard's 1.15
        /// multiplier rounds that to 14. With no balance config the timer freezes and no income is
        /// paid.
        /// </summary>
        private void UpdateIncome()
        {
            GameBalanceConfig balance = GameContext.Balance;
            if (balance == null)
            {
                return;
            }

            _incomeTimer -= Time.deltaTime;
            if (_incomeTimer > 0f)
            {
                return;
            }

            _incomeTimer += balance.IncomeTickSeconds;
            int rawIncome = balance.BaseGoldPerTick + _miners * balance.MinerGoldPerTick + EnemyOutposts * balance.OutpostGoldPerTick;
            Gold += Mathf.Max(0, Mathf.RoundToInt(rawIncome * _tuning.IncomeMultiplier));
        }

        /// <summary>
        /// Growth is capped by free capacity. For example, growth 2 with capacity 8 and 7 followers
        /// adds 1. Roles are then reassigned so new followers start mining or training immediately.
        /// </summary>
        private void UpdateFollowerGrowth()
        {
            GameBalanceConfig balance = GameContext.Balance;
            if (balance == null)
            {
                return;
            }

            _growthTimer -= Time.deltaTime;
            if (_growthTimer > 0f)
            {
                return;
            }

            _growthTimer += balance.FollowerGrowthIntervalSeconds;
            int growth = balance.BaseFollowerGrowthPerTick + _growthBonus;
            int freeCapacity = Capacity - TotalFollowers;
            if (growth > 0 && freeCapacity > 0)
            {
                _baseFollowers += Mathf.Min(growth, freeCapacity);
                ReassignFollowers();
            }
        }

        /// <summary>
        /// With an empty roster, a purchase round runs first at zero reserve, so the enemy always
        /// fields something. The priority building then gets a chance at the gold before the
        /// regular purchase round. The tower roll happens only if no priority building was started;
        /// the upgrade roll is independent of both.
        /// </summary>
        private void RunStrategicDecision()
        {
            if (GetTotalPurchasedSlots() == 0)
            {
                BuyPermanentRosterSlots();
            }

            bool builtPriority = TryBuildPriorityBuilding();
            BuyPermanentRosterSlots();

            if (!builtPriority && _random.NextDouble() <= _tuning.TowerAggression)
            {
                TryBuildTower();
            }

            if (_random.NextDouble() <= _tuning.UpgradeAggression)
            {
                TryUpgradeBuilding();
            }
        }

        /// <summary>
        /// Rescans buildings and spends gold earned since the last decision before the wave goes
        /// out. Each lane's list is sorted by RoleOrder so front-line units spawn first. Empty
        /// lanes start no coroutine.
        /// </summary>
        public void SpawnWave(float elapsedSeconds)
        {
            if (!_initialized || GameContext.Waves == null)
            {
                return;
            }

            RefreshBuildingEconomy();
            BuyPermanentRosterSlots();
            foreach (LaneId lane in Enum.GetValues(typeof(LaneId)))
            {
                List<UnitDefinition> rosterLane = ExpandRoster(lane).OrderBy(unit => RoleOrder(unit.Role)).ToList();
                if (rosterLane.Count > 0)
                {
                    StartCoroutine(GameContext.Waves.SpawnList(rosterLane, Team.Enemy, lane));
                }
            }
        }

        /// <summary>
        /// Walks a fixed priority chain and considers only the first missing kind: Mine, then
        /// Barracks, then a FollowersHouse when followers are within one of capacity, then a Forge
        /// after 150 s on Hard or 260 s otherwise. A missing catalog entry means nothing is built
        /// this call. The worker request is at least 1 even when none are free;
        /// TryLockConstructionWorkers refuses requests larger than AvailableFollowers.
        /// </summary>
        private bool TryBuildPriorityBuilding()
        {
            GameContentCatalog content = GameContext.Content;
            if (content == null || GameContext.Build == null)
            {
                return false;
            }

            BuildingDefinition definition = null;
            if (!BuildService.IsBuildingKindPresentOrUnderConstruction(BuildingKind.Mine, Team.Enemy))
            {
                definition = content.Mine != null ? content.Mine.Definition : null;
            }
            else if (!BuildService.IsBuildingKindPresentOrUnderConstruction(BuildingKind.Barracks, Team.Enemy))
            {
                definition = content.Barracks != null ? content.Barracks.Definition : null;
            }
            else if (TotalFollowers >= Capacity - 1 && !BuildService.IsBuildingKindPresentOrUnderConstruction(BuildingKind.FollowersHouse, Team.Enemy))
            {
                definition = content.FollowersHouse != null ? content.FollowersHouse.Definition : null;
            }
            else if (GameContext.Match != null)
            {
                float timeGate = Difficulty == EnemyDifficulty.Hard ? 150f : 260f;
                if (GameContext.Match.ElapsedSeconds >= timeGate && !BuildService.IsBuildingKindPresentOrUnderConstruction(BuildingKind.Forge, Team.Enemy))
                {
                    definition = content.Forge != null ? content.Forge.Definition : null;
                }
            }

            if (definition == null || !CanCommit(definition.GoldCost, GetAdaptiveReserve()))
            {
                return false;
            }

            // Only base building slots qualify, not outpost slots.
            ConstructionSlot slot = FindEmptySlot(Team.Enemy, SlotKind.Building, false);
            if (slot == null)
            {
                return false;
            }

            return GameContext.Build.TryBuildEnemy(
                slot,
                definition,
                Mathf.Min(_tuning.ConstructionWorkers, Mathf.Max(1, AvailableFollowers)),
                this,
                out _);
        }

        /// <summary>
        /// Forges are never upgraded here. Barracks come first, then lower levels first. The first
        /// building that passes the reserve check and whose upgrade succeeds ends the search. The
        /// economy is then rescanned because slots and bonuses depend on level.
        /// </summary>
        private bool TryUpgradeBuilding()
        {
            List<BuildingRuntime> buildings = FindObjectsByType<BuildingRuntime>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(building => building != null && building.Team == Team.Enemy && building.Definition != null && building.Definition.Kind != BuildingKind.Forge && building.CanUpgrade)
                .OrderBy(building => building.Definition.Kind == BuildingKind.Barracks ? 0 : 1)
                .ThenBy(building => building.Level)
                .ToList();

            for (int i = 0; i < buildings.Count; i++)
            {
                BuildingRuntime building = buildings[i];
                if (CanCommit(building.NextUpgradeCost, GetAdaptiveReserve()) && building.TryUpgradeForAi(this, out _))
                {
                    RefreshBuildingEconomy();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the slot before the tower type, so no tower is chosen when no slot is free. The
        /// gold check uses the chosen type's cost.
        /// </summary>
        private bool TryBuildTower()
        {
            if (GameContext.Content == null || GameContext.Build == null)
            {
                return false;
            }

            ConstructionSlot slot = FindEmptyEnemyTowerSlot();
            if (slot == null)
            {
                return false;
            }

            TowerDefinition definition = ChooseTowerDefinition();
            if (definition == null || !CanCommit(definition.GoldCost, GetAdaptiveReserve()))
            {
                return false;
            }

            return GameContext.Build.TryBuildEnemy(
                slot,
                definition,
                Mathf.Min(_tuning.ConstructionWorkers, Mathf.Max(1, AvailableFollowers)),
                this,
                out _);
        }

        /// <summary>
        /// Empty enemy tower slots at outposts are preferred. Base slots are used only when no
        /// outpost slot is free. A random slot is picked from whichever group is used.
        /// </summary>
        private ConstructionSlot FindEmptyEnemyTowerSlot()
        {
            ConstructionSlot[] slots = FindObjectsByType<ConstructionSlot>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            List<ConstructionSlot> outpostSlots = new List<ConstructionSlot>();
            List<ConstructionSlot> baseSlots = new List<ConstructionSlot>();
            for (int i = 0; i < slots.Length; i++)
            {
                ConstructionSlot slot = slots[i];
                if (slot == null || slot.Owner != Team.Enemy || slot.SlotKind != SlotKind.Tower || !slot.IsAvailable || !slot.IsEmpty)
                {
                    continue;
                }

                if (slot.GetComponentInParent<OutpostController>() != null)
                {
                    outpostSlots.Add(slot);
                }
                else
                {
                    baseSlots.Add(slot);
                }
            }

            List<ConstructionSlot> candidates = outpostSlots.Count > 0 ? outpostSlots : baseSlots;
            return candidates.Count == 0 ? null : candidates[_random.Next(candidates.Count)];
        }

        /// <summary>
        /// Returns the first match in FindObjectsSortMode.None order, which Unity leaves
        /// unspecified. With includeOutposts false, slots under an OutpostController are skipped.
        /// </summary>
        private static ConstructionSlot FindEmptySlot(Team team, SlotKind kind, bool includeOutposts)
        {
            ConstructionSlot[] slots = FindObjectsByType<ConstructionSlot>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < slots.Length; i++)
            {
                ConstructionSlot slot = slots[i];
                if (slot == null || slot.Owner != team || slot.SlotKind != kind || !slot.IsAvailable || !slot.IsEmpty)
                {
                    continue;
                }

                bool isOutpost = slot.GetComponentInParent<OutpostController>() != null;
                if (!includeOutposts && isOutpost)
                {
                    continue;
                }

                return slot;
            }

            return null;
        }

        /// <summary>
        /// After 240 s, there is a 50% chance of the ballista. Failing that, after 120 s there is a
        /// 35% chance of the obelisk. Otherwise the watch tower is chosen. At 300 s the obelisk
        /// chance is therefore 0.5 × 0.35 = 0.175.
        /// </summary>
        private TowerDefinition ChooseTowerDefinition()
        {
            GameContentCatalog content = GameContext.Content;
            if (content == null)
            {
                return null;
            }

            float elapsed = GameContext.Match != null ? GameContext.Match.ElapsedSeconds : 0f;
            if (elapsed > 240f && content.HephaestusBallista != null && content.HephaestusBallista.Definition != null && _random.NextDouble() < 0.50)
            {
                return content.HephaestusBallista.Definition;
            }
            if (elapsed > 120f && content.AthenaObelisk != null && content.AthenaObelisk.Definition != null && _random.NextDouble() < 0.35)
            {
                return content.AthenaObelisk.Definition;
            }
            return content.WatchTower != null ? content.WatchTower.Definition : null;
        }

        /// <summary>
        /// Each round picks a lane. If that lane is at the cap, the round falls back to the
        /// least-filled lane. If even that lane is full, every lane is capped and the call stops.
        /// Any failure to find or afford a unit also ends the whole call, not just that round. The
        /// very first purchase ignores the reserve.
        /// </summary>
        private void BuyPermanentRosterSlots()
        {
            int count = Mathf.Max(1, _tuning.PurchasesPerDecision);
            for (int iteration = 0; iteration < count; iteration++)
            {
                LaneId lane = ChooseLaneForPurchase();
                if (GetTotalSlots(lane) >= _tuning.MaxRosterSlotsPerLane)
                {
                    lane = Enum.GetValues(typeof(LaneId)).Cast<LaneId>().OrderBy(GetTotalSlots).First();
                }
                if (GetTotalSlots(lane) >= _tuning.MaxRosterSlotsPerLane)
                {
                    return;
                }

                UnitDefinition unit = ChooseAffordableUnit(lane);
                if (unit == null)
                {
                    return;
                }

                int reserve = GetTotalPurchasedSlots() == 0 ? 0 : GetAdaptiveReserve();
                if (!CanCommit(unit.GoldCost, reserve))
                {
                    return;
                }

                Gold -= unit.GoldCost;
                Dictionary<UnitDefinition, int> laneRoster = _rosters[lane];
                laneRoster[unit] = laneRoster.TryGetValue(unit, out int current) ? current + 1 : 1;
            }
        }

        /// <summary>
        /// With probability CounterPlayerLanes, picks the lane where the player's total minus ours
        /// is largest, with ties going to our emptier lane. Otherwise it picks randomly among lanes
        /// within one slot of the minimum. For example, counts of 2, 3 and 5 allow only the lanes
        /// holding 2 or 3.
        /// </summary>
        private LaneId ChooseLaneForPurchase()
        {
            if (GameContext.Waves != null && _random.NextDouble() < _tuning.CounterPlayerLanes)
            {
                return Enum.GetValues(typeof(LaneId)).Cast<LaneId>()
                    .OrderByDescending(lane => GameContext.Waves.GetTotalSlots(lane) - GetTotalSlots(lane))
                    .ThenBy(lane => GetTotalSlots(lane))
                    .First();
            }

            int min = _rosters.Keys.Min(GetTotalSlots);
            List<LaneId> leastFilled = _rosters.Keys.Where(lane => GetTotalSlots(lane) <= min + 1).ToList();
            return leastFilled[_random.Next(leastFilled.Count)];
        }

        /// <summary>
        /// Filters by barracks tier and current gold only; the caller applies the reserve. Each
        /// weight is then multiplied by a role modifier. With no fronts in the lane, a front unit's
        /// weight is multiplied by 6. With 3 fronts and 1 ranged, a ranged unit's weight is
        /// multiplied by 3.5. Weights are floored at 0.01 before the weighted roll.
        /// </summary>
        private UnitDefinition ChooseAffordableUnit(LaneId lane)
        {
            List<(UnitDefinition unit, float weight)> candidates = GetWeightedAvailableUnits();
            candidates = candidates
                .Where(pair => pair.unit != null && pair.unit.UnlockTier <= BarracksTier && pair.unit.GoldCost <= Gold)
                .ToList();
            if (candidates.Count == 0)
            {
                return null;
            }

            Dictionary<UnitDefinition, int> roster = _rosters[lane];
            // Front and HeavyFront count together as front line when balancing the lane.
            int fronts = CountRole(roster, UnitRole.Front) + CountRole(roster, UnitRole.HeavyFront);
            int ranged = CountRole(roster, UnitRole.Ranged);
            int support = CountRole(roster, UnitRole.Support);
            int siege = CountRole(roster, UnitRole.Siege);
            float elapsed = GameContext.Match != null ? GameContext.Match.ElapsedSeconds : 0f;

            for (int i = 0; i < candidates.Count; i++)
            {
                (UnitDefinition unit, float weight) = candidates[i];
                float modifier = 1f;
                switch (unit.Role)
                {
                    case UnitRole.Front:
                    case UnitRole.HeavyFront:
                        if (fronts == 0) modifier += 5f;
                        else if (fronts <= ranged) modifier += 2f;
                        break;
                    case UnitRole.Ranged:
                        if (fronts > ranged) modifier += 2.5f;
                        break;
                    case UnitRole.Support:
                        if (fronts >= 2 && support == 0) modifier += 2.5f;
                        break;
                    case UnitRole.Siege:
                        if (elapsed >= 160f && siege == 0) modifier += 3f;
                        break;
                }
                candidates[i] = (unit, Mathf.Max(0.01f, weight * modifier));
            }

            double total = candidates.Sum(pair => pair.weight);
            // The roll falls in [0, total), and the first candidate whose cumulative weight
            // reaches it wins. The final return covers floating-point rounding at the top end.
            double roll = _random.NextDouble() * total;
            double cursor = 0;
            for (int i = 0; i < candidates.Count; i++)
            {
                cursor += candidates[i].weight;
                if (roll <= cursor)
                {
                    return candidates[i].unit;
                }
            }

            return candidates[candidates.Count - 1].unit;
        }

        /// <summary>
        /// Uses the profile phase for the current match time when it has entries. Only entries with
        /// a positive weight are kept, so a phase with no usable entries yields an empty list
        /// rather than the catalog. Without a phase, every catalog unit gets weight 1.
        /// </summary>
        private List<(UnitDefinition unit, float weight)> GetWeightedAvailableUnits()
        {
            EnemyWaveProfile.Phase phase = profile != null && GameContext.Match != null
                ? profile.GetPhase(GameContext.Match.ElapsedSeconds)
                : null;
            if (phase != null && phase.Units != null && phase.Units.Count > 0)
            {
                return phase.Units
                    .Where(entry => entry != null && entry.Unit != null && entry.Weight > 0f)
                    .Select(entry => (entry.Unit, entry.Weight))
                    .ToList();
            }

            GameContentCatalog content = GameContext.Content;
            return content == null
                ? new List<(UnitDefinition unit, float weight)>()
                : content.Units
                    .Where(entry => entry != null && entry.Definition != null)
                    .Select(entry => (entry.Definition, 1f))
                    .ToList();
        }

        /// <summary>
        /// Rebuilds all building-derived counts from the enemy buildings currently in the scene, at
        /// their current levels. It then redistributes followers against the new slot counts.
        /// </summary>
        private void RefreshBuildingEconomy()
        {
            _minerSlots = 0;
            _trainerSlots = 0;
            _buildingCapacityBonus = 0;
            _growthBonus = 0;
            BuildingRuntime[] buildings = FindObjectsByType<BuildingRuntime>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < buildings.Length; i++)
            {
                BuildingRuntime building = buildings[i];
                if (building == null || building.Team != Team.Enemy || building.Definition == null)
                {
                    continue;
                }
                _minerSlots += building.Definition.GetMinerSlots(building.Level);
                _trainerSlots += building.Definition.GetTrainerSlots(building.Level);
                _buildingCapacityBonus += building.Definition.GetFollowerCapacityBonus(building.Level);
                _growthBonus += building.Definition.GetFollowerGrowthBonus(building.Level);
            }

            ReassignFollowers();
        }

        /// <summary>
        /// Miners get a preferred share of the non-building followers: 65% on Hard and 80%
        /// otherwise, rounded up and limited by miner slots. Trainers get what remains, limited by
        /// trainer slots. Any leftover followers stay idle. For example, 6 workers give 4 miners on
        /// Hard or 5 otherwise.
        /// </summary>
        private void ReassignFollowers()
        {
            int workableFollowers = Mathf.Max(0, TotalFollowers - _buildersLocked);
            int preferredMiners = Difficulty == EnemyDifficulty.Hard
                ? Mathf.CeilToInt(workableFollowers * 0.65f)
                : Mathf.CeilToInt(workableFollowers * 0.8f);
            _miners = Mathf.Min(_minerSlots, preferredMiners);
            int remaining = Mathf.Max(0, workableFollowers - _miners);
            _trainers = Mathf.Min(_trainerSlots, remaining);
        }

        /// <summary>
        /// Lowers the reserve early in the match. It is capped at 20 until a Mine is built and at
        /// 15 while fewer than 3 slots are bought. On easy, the 70 reserve therefore starts at 15.
        /// </summary>
        private int GetAdaptiveReserve()
        {
            int reserve = _tuning.GoldReserve;
            if (!BuildingRuntime.IsBuilt(BuildingKind.Mine, Team.Enemy))
            {
                reserve = Mathf.Min(reserve, 20);
            }
            if (GetTotalPurchasedSlots() < 3)
            {
                reserve = Mathf.Min(reserve, 15);
            }
            return reserve;
        }

        /// <summary>
        /// Rejects negative costs and treats a negative reserve as zero.
        /// </summary>
        private bool CanCommit(int cost, int reserve)
        {
            return cost >= 0 && Gold >= cost + Mathf.Max(0, reserve);
        }

        /// <summary>
        /// Adds one list entry per purchased count, so a count of 3 yields the unit three times.
        /// </summary>
        private List<UnitDefinition> ExpandRoster(LaneId lane)
        {
            List<UnitDefinition> result = new List<UnitDefinition>();
            foreach (KeyValuePair<UnitDefinition, int> entry in _rosters[lane])
            {
                if (entry.Key == null)
                {
                    continue;
                }
                for (int i = 0; i < entry.Value; i++)
                {
                    result.Add(entry.Key);
                }
            }
            return result;
        }

        /// <summary>
        /// Negative counts are ignored in the sum.
        /// </summary>
        private int GetTotalSlots(LaneId lane)
        {
            return _rosters[lane].Values.Sum(value => Mathf.Max(0, value));
        }

        private int GetTotalPurchasedSlots()
        {
            return _rosters.Keys.Sum(GetTotalSlots);
        }

        private static int CountRole(Dictionary<UnitDefinition, int> roster, UnitRole role)
        {
            int count = 0;
            foreach (KeyValuePair<UnitDefinition, int> entry in roster)
            {
                if (entry.Key != null && entry.Key.Role == role)
                {
                    count += entry.Value;
                }
            }
            return count;
        }

        /// <summary>
        /// Spawn order within a lane: front, heavy front, support, ranged, siege, then any other
        /// role.
        /// </summary>
        private static int RoleOrder(UnitRole role)
        {
            return role switch
            {
                UnitRole.Front => 0,
                UnitRole.HeavyFront => 1,
                UnitRole.Support => 2,
                UnitRole.Ranged => 3,
                UnitRole.Siege => 4,
                _ => 5
            };
        }

        /// <summary>
        /// Applies no reserve; callers already checked the reserve with CanCommit before starting
        /// construction.
        /// </summary>
        public bool TrySpendConstructionGold(int amount)
        {
            if (amount < 0 || Gold < amount)
            {
                return false;
            }

            Gold -= amount;
            return true;
        }

        /// <summary>
        /// Negative refunds are ignored.
        /// </summary>
        public void RefundConstructionGold(int amount)
        {
            Gold += Mathf.Max(0, amount);
        }

        /// <summary>
        /// Always locks at least 1 worker. Reassigning afterwards pulls the locked followers out of
        /// mining and training.
        /// </summary>
        public bool TryLockConstructionWorkers(int workers)
        {
            workers = Mathf.Max(1, workers);
            if (AvailableFollowers < workers)
            {
                return false;
            }

            _buildersLocked += workers;
            ReassignFollowers();
            return true;
        }

        /// <summary>
        /// Clamped so the locked count never goes below zero. Released followers are reassigned
        /// straight away.
        /// </summary>
        public void ReleaseConstructionWorkers(int workers)
        {
            _buildersLocked = Mathf.Max(0, _buildersLocked - Mathf.Max(0, workers));
            ReassignFollowers();
        }

        /// <summary>
        /// Both definitions are ignored; a full rescan picks up whatever the finished construction
        /// changed.
        /// </summary>
        public void NotifyConstructionCompleted(BuildingDefinition building, TowerDefinition tower)
        {
            RefreshBuildingEconomy();
        }
    }
}
