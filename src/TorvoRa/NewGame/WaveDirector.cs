/*
 * Keeps, for each lane, a permanent roster of purchased unit slots that is spawned again on every
 * wave rather than used up. Initialize must run first: it sets the balance config, clears the
 * rosters and subscribes to building changes. From then on, Update advances a wave timer and
 * launches a spawn coroutine each time the timer completes. Buying and selling slots goes through
 * GameContext.Economy and is refused during the spawn lock just before a wave. UI listeners follow
 * the state through the timer, roster and wave events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class WaveDirector : MonoBehaviour
    {
        /// <summary>
        /// Maps each unit definition to its number of slots. Only these three lanes have entries,
        /// and spawning a wave leaves the counts unchanged.
        /// </summary>
        private readonly Dictionary<LaneId, Dictionary<UnitDefinition, int>> _playerRosters =
            new Dictionary<LaneId, Dictionary<UnitDefinition, int>>
            {
                { LaneId.Top, new Dictionary<UnitDefinition, int>() },
                { LaneId.Mid, new Dictionary<UnitDefinition, int>() },
                { LaneId.Bottom, new Dictionary<UnitDefinition, int>() }
            };

        private GameBalanceConfig _balance;
        private bool _initialized;
        /// <summary>
        /// Stores the fraction of the current interval that has passed, not seconds. A change to
        /// the interval mid-wave therefore rescales the time left: at 0.5 progress, an interval of
        /// 35 s leaves 17.5 s, and a new interval of 20 s leaves 10 s.
        /// </summary>
        private float _waveProgress;

        public float TimeToNextWave { get; private set; }
        public float CurrentWaveInterval => GetCurrentInterval();
        /// <summary>
        /// Stays false until Initialize sets the balance config.
        /// </summary>
        public bool IsSpawnLocked => _balance != null && TimeToNextWave <= _balance.SpawnLockSeconds;
        public int WaveIndex { get; private set; }
        public int CurrentBarracksTier => BuildingRuntime.GetBarracksTier();

        public event Action<float> WaveTimerChanged;
        public event Action<LaneId> QueueChanged;
        public event Action<LaneId> RosterChanged;
        public event Action<int> WaveStarted;

        /// <summary>
        /// Can be called again to restart. Rosters, progress and wave index are reset, and no
        /// refund is given.
        /// </summary>
        public void Initialize(GameBalanceConfig balance)
        {
            _balance = balance;
            foreach (Dictionary<UnitDefinition, int> roster in _playerRosters.Values)
                roster.Clear();

            _waveProgress = 0f;
            // Runs after _balance is assigned, because GetCurrentInterval reads it.
            TimeToNextWave = GetCurrentInterval();
            WaveIndex = 0;
            _initialized = true;
            // Removing the handler before adding it keeps repeated Initialize calls from
            // subscribing twice.
            BuildingRuntime.BuildingRosterChanged -= OnBuildingRosterChanged;
            BuildingRuntime.BuildingRosterChanged += OnBuildingRosterChanged;
            WaveTimerChanged?.Invoke(TimeToNextWave);
        }

        private void Update()
        {
            // The timer freezes while no match is running.
            if (!_initialized || GameContext.Match == null || !GameContext.Match.IsRunning)
                return;

            float interval = GetCurrentInterval();
            // Each frame adds deltaTime divided by the interval. With a 35 s interval and a 0.02 s
            // frame, that is about 0.00057.
            _waveProgress += Time.deltaTime / Mathf.Max(0.1f, interval);
            TimeToNextWave = Mathf.Max(0f, (1f - _waveProgress) * interval);
            WaveTimerChanged?.Invoke(TimeToNextWave);

            if (_waveProgress < 1f)
                return;

            // Resetting to zero drops any overshoot past 1.
            _waveProgress = 0f;
            // The spawn runs as a coroutine, so units appear over later frames while the next
            // countdown starts at once.
            StartCoroutine(SpawnCurrentWave());
            TimeToNextWave = GetCurrentInterval();
            WaveTimerChanged?.Invoke(TimeToNextWave);
        }

        public IReadOnlyList<WaveRosterEntry> GetRoster(LaneId lane)
        {
            // Skips null keys and zero counts, orders by role and then by display name, and
            // returns a new list.
            return _playerRosters[lane]
                .Where(pair => pair.Key != null && pair.Value > 0)
                .OrderBy(pair => GetRoleOrder(pair.Key.Role))
                .ThenBy(pair => pair.Key.DisplayName)
                .Select(pair => new WaveRosterEntry(pair.Key, pair.Value))
                .ToList();
        }

        public IReadOnlyList<UnitDefinition> GetQueue(LaneId lane)
        {
            // Returns one entry per slot, so a unit with 3 slots appears three times.
            return ExpandRoster(lane);
        }

        public int GetUnitCount(LaneId lane, UnitDefinition definition)
        {
            return definition == null ? 0 : _playerRosters[lane].TryGetValue(definition, out int count) ? count : 0;
        }

        public int GetTotalSlots(LaneId lane)
        {
            int total = 0;
            foreach (int count in _playerRosters[lane].Values)
                total += Mathf.Max(0, count);
            return total;
        }

        public int GetQueueGoldCost(LaneId lane)
        {
            int total = 0;
            foreach (KeyValuePair<UnitDefinition, int> pair in _playerRosters[lane])
            {
                // Example: 3 slots of a 50-gold unit add 150.
                if (pair.Key != null && pair.Value > 0)
                    total += pair.Key.GoldCost * pair.Value;
            }

            return total;
        }

        public bool IsUnitUnlocked(UnitDefinition definition)
        {
            // Locked units can still sit in a roster, because selling does not check this.
            return definition != null && definition.UnlockTier <= CurrentBarracksTier;
        }

        public string GetUnlockRequirement(UnitDefinition definition)
        {
            if (definition == null || IsUnitUnlocked(definition))
                return string.Empty;

            // Tiers of 0 or less give an empty string even while the unit is locked.
            return definition.UnlockTier > 0
                ? $"Нужна Казарма уровня {definition.UnlockTier}"
                : string.Empty;
        }

        public bool TryPurchaseUnitSlot(UnitDefinition definition)
        {
            // Falls back to the Mid lane when no lane selection exists.
            LaneId lane = GameContext.LaneSelection != null
                ? GameContext.LaneSelection.SelectedLane
                : LaneId.Mid;
            return TryPurchaseUnitSlot(definition, lane);
        }

        public bool TryPurchaseUnitSlot(UnitDefinition definition, LaneId lane)
        {
            // Each refusal plays the UI error sound.
            if (definition == null || IsSpawnLocked || GameContext.Economy == null || !IsUnitUnlocked(definition))
            {
                PlayUiError();
                return false;
            }

            int current = GetUnitCount(lane, definition);
            // A limit of 0 or less, including the case with no balance config, means no cap.
            int limit = _balance != null ? _balance.MaxPermanentSlotsPerUnitPerLane : 0;
            if (limit > 0 && current >= limit)
            {
                PlayUiError();
                return false;
            }

            // Gold is spent only after every other check passes, and the roster changes only after
            // a successful spend.
            if (!GameContext.Economy.TrySpend(definition.GoldCost))
            {
                PlayUiError();
                return false;
            }

            _playerRosters[lane][definition] = current + 1;
            NotifyRosterChanged(lane);
            // Prefers the context audio service and otherwise uses GameAudioService.Active.
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            audio?.PlayUi(audio.Library != null ? audio.Library.UnitPurchase : null, 0.9f);
            return true;
        }

        public bool TrySellUnitSlot(UnitDefinition definition, LaneId lane)
        {
            // Unlike purchase, a refused sell plays no error sound.
            if (definition == null || IsSpawnLocked || GameContext.Economy == null)
                return false;

            int current = GetUnitCount(lane, definition);
            if (current <= 0)
                return false;

            // Removing the key at the last slot keeps zero counts out of the roster.
            if (current == 1)
                _playerRosters[lane].Remove(definition);
            else
                _playerRosters[lane][definition] = current - 1;

            // The refund fraction defaults to a full refund when no balance config exists.
            // Example: cost 60 at 0.5 refunds 30.
            float refund = _balance != null ? _balance.PermanentSlotSellRefund : 1f;
            GameContext.Economy.AddGold(Mathf.RoundToInt(definition.GoldCost * refund));
            NotifyRosterChanged(lane);
            return true;
        }

        /// <summary>
        /// Queue calls buy a permanent slot exactly as a purchase does.
        /// </summary>
        public bool TryQueueUnit(UnitDefinition definition)
        {
            return TryPurchaseUnitSlot(definition);
        }

        public bool TryQueueUnit(UnitDefinition definition, LaneId lane)
        {
            return TryPurchaseUnitSlot(definition, lane);
        }

        public bool TryRemoveUnit(LaneId lane, int index)
        {
            // The index refers to the same expanded, sorted list that GetQueue returns.
            IReadOnlyList<UnitDefinition> queue = ExpandRoster(lane);
            if (index < 0 || index >= queue.Count)
                return false;

            return TrySellUnitSlot(queue[index], lane);
        }

        public void ClearQueue(LaneId lane, bool refund)
        {
            if (IsSpawnLocked)
                return;

            // The lane's total cost is refunded and rounded once, before the roster is cleared.
            if (refund && GameContext.Economy != null)
            {
                int cost = GetQueueGoldCost(lane);
                float refund01 = _balance != null ? _balance.PermanentSlotSellRefund : 1f;
                GameContext.Economy.AddGold(Mathf.RoundToInt(cost * refund01));
            }

            _playerRosters[lane].Clear();
            NotifyRosterChanged(lane);
        }

        private IEnumerator SpawnCurrentWave()
        {
            // The index is raised before the event, so the first wave reports 1.
            WaveIndex++;
            WaveStarted?.Invoke(WaveIndex);
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            audio?.PlayUi(audio.Library != null ? audio.Library.WaveStart : null, 0.9f);

            foreach (LaneId lane in Enum.GetValues(typeof(LaneId)))
            {
                // Each lane gets its own coroutine, so lanes spawn in parallel. Units are ordered
                // by role, so front roles come first.
                List<UnitDefinition> playerUnits = ExpandRoster(lane)
                    .Where(unit => unit != null)
                    .OrderBy(unit => GetRoleOrder(unit.Role))
                    .ToList();

                StartCoroutine(SpawnList(playerUnits, Team.Player, lane));
            }

            // One enemy wave is spawned per player wave and is passed the match's elapsed seconds.
            GameContext.EnemyWaves?.SpawnWave(GameContext.Match != null ? GameContext.Match.ElapsedSeconds : 0f);

            yield return null;
        }

        /// <summary>
        /// Spawns units one by one for a team and lane, waiting for role delays and spacing between
        /// them.
        /// </summary>
        public IEnumerator SpawnList(IReadOnlyList<UnitDefinition> units, Team team, LaneId lane)
        {
            if (units == null || units.Count == 0)
                yield break;

            // Holds the largest role delay already waited. Role delays act as offsets counted only
            // from earlier role waits, not from spacing waits. Example: Front 0 s and Ranged 2 s
            // with a multiplier of 1: front units wait 0 s, the first ranged unit waits 2 s, and
            // later ranged units wait 0 s.
            float previousRoleDelay = 0f;
            for (int i = 0; i < units.Count; i++)
            {
                UnitDefinition unit = units[i];
                if (unit == null)
                    continue;

                // The multiplier is read again for each unit, so changes take effect mid-wave.
                float spawnMultiplier = GetSpawnDelayMultiplier(team);
                float absoluteRoleDelay = (_balance != null ? _balance.GetRoleSpawnDelay(unit.Role) : 0f) * spawnMultiplier;
                float roleDelay = Mathf.Max(0f, absoluteRoleDelay - previousRoleDelay);
                if (roleDelay > 0f)
                    yield return new WaitForSeconds(roleDelay);
                previousRoleDelay = Mathf.Max(previousRoleDelay, absoluteRoleDelay);

                // Units are skipped when no spawner exists, but all the waits still happen.
                GameContext.UnitSpawner?.Spawn(unit, team, lane);

                if (_balance != null && _balance.UnitSpawnSpacingSeconds > 0f)
                {
                    spawnMultiplier = GetSpawnDelayMultiplier(team);
                    yield return new WaitForSeconds(_balance.UnitSpawnSpacingSeconds * spawnMultiplier);
                }
            }
        }

        private List<UnitDefinition> ExpandRoster(LaneId lane)
        {
            List<UnitDefinition> result = new List<UnitDefinition>();
            foreach (KeyValuePair<UnitDefinition, int> pair in _playerRosters[lane])
            {
                // Null keys are skipped, and a count of 0 or less adds no copies.
                if (pair.Key == null)
                    continue;

                for (int i = 0; i < pair.Value; i++)
                    result.Add(pair.Key);
            }

            return result
                .OrderBy(unit => GetRoleOrder(unit.Role))
                .ThenBy(unit => unit.DisplayName)
                .ToList();
        }

        private static float GetSpawnDelayMultiplier(Team team)
        {
            // Player spawns use the followers multiplier, enemy spawns use the enemy-wave
            // multiplier, and any other team uses 1.
            if (team == Team.Player)
                return GameContext.Followers != null ? GameContext.Followers.UnitSpawnDelayMultiplier : 1f;

            if (team == Team.Enemy)
                return GameContext.EnemyWaves != null ? GameContext.EnemyWaves.UnitSpawnDelayMultiplier : 1f;

            return 1f;
        }

        /// <summary>
        /// Holds a definition and its slot count, fixed when the entry is created.
        /// </summary>
        public sealed class WaveRosterEntry
        {
            public UnitDefinition Definition { get; }
            public int Count { get; }

            public WaveRosterEntry(UnitDefinition definition, int count)
            {
                Definition = definition;
                Count = count;
            }
        }

        private float GetCurrentInterval()
        {
            // Defaults to 35 s with no balance config and is floored at 5 s. Example: 35 × 0.8 ×
            // 0.9 gives 25.2 s, and 35 × 0.1 gives 5 s.
            float baseInterval = _balance != null ? _balance.WaveIntervalSeconds : 35f;
            if (GameContext.Followers != null)
                baseInterval *= GameContext.Followers.WaveIntervalMultiplier;
            if (GameContext.Upgrades != null)
                baseInterval *= GameContext.Upgrades.GetWaveIntervalMultiplier();
            return Mathf.Max(5f, baseInterval);
        }

        private void NotifyRosterChanged(LaneId lane)
        {
            // Every roster change raises both events, QueueChanged first.
            QueueChanged?.Invoke(lane);
            RosterChanged?.Invoke(lane);
        }

        private static void PlayUiError()
        {
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            audio?.PlayUi(audio.Library != null ? audio.Library.UiError : null, 0.8f);
        }

        private void OnBuildingRosterChanged()
        {
            // Unlock checks read the barracks tier from BuildingRuntime, so any building change
            // re-notifies every lane.
            foreach (LaneId lane in Enum.GetValues(typeof(LaneId)))
                NotifyRosterChanged(lane);
        }

        private static int GetRoleOrder(UnitRole role)
        {
            // Lower values list and spawn first, and unlisted roles come last with 5.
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

        private void OnDestroy()
        {
            // The event is static, so without this the destroyed director would still be called.
            BuildingRuntime.BuildingRosterChanged -= OnBuildingRosterChanged;
        }
    }
}
