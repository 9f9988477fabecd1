using System;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// The player's followers: the same rules as the AI's mirror in EnemyWaveDirector (outpost
    /// bonus, capacity, growth capped at free capacity, trainer speed-up), except that miners and
    /// trainers are set by hand through FollowerPanel and builders are locked by BuildService.
    /// </summary>
    public sealed class FollowerService : MonoBehaviour
    {
        private GameBalanceConfig _balance;
        private float _growthTimer;
        private int _baseFollowers;
        private int _baseCapacity;
        private int _outposts;
        private int _capacityBonus;

        /// <summary>
        /// Each player-owned outpost adds followers on top of the base count.
        /// </summary>
        public int Total => Mathf.Max(0, _baseFollowers + _outposts * OutpostFollowerBonus);
        /// <summary>
        /// Never below the current total, so free capacity is zero at worst.
        /// </summary>
        public int Capacity => Mathf.Max(Total, _baseCapacity + _capacityBonus + _outposts * OutpostFollowerBonus);
        public int Available => Mathf.Max(0, Total - Mining - Training - BuildingLocked);
        public int Mining { get; private set; }
        public int MinerSlots { get; private set; }
        public int Training { get; private set; }
        public int TrainerSlots { get; private set; }
        public int BuildingLocked { get; private set; }
        public int GrowthBonusPerTick { get; private set; }

        /// <summary>
        /// The AI's formula: each trainer cuts the delay by TrainerSpeedBonusPerFollower, up to
        /// MaxWaveIntervalReduction, and the multiplier never falls below 0.4.
        /// </summary>
        public float UnitSpawnDelayMultiplier
        {
            get
            {
                if (_balance == null)
                {
                    return 1f;
                }

                float reduction = Mathf.Min(_balance.MaxWaveIntervalReduction, Training * _balance.TrainerSpeedBonusPerFollower);
                return Mathf.Clamp(1f - reduction, 0.4f, 1f);
            }
        }

        /// <summary>
        /// The player's trainers shorten the wave timer as much as the spawn spacing.
        /// </summary>
        public float WaveIntervalMultiplier => UnitSpawnDelayMultiplier;
        private int OutpostFollowerBonus => _balance != null ? _balance.OutpostFollowerBonus : 1;

        public event Action Changed;

        public void Initialize(GameBalanceConfig balance)
        {
            _balance = balance;
            // The same fallbacks as the AI when no balance is set: 4 followers, capacity 8, growth
            // every 20 s.
            _baseFollowers = balance != null ? balance.StartFollowers : 4;
            _baseCapacity = balance != null ? balance.StartFollowerCapacity : 8;
            _growthTimer = balance != null ? balance.FollowerGrowthIntervalSeconds : 20f;
            Changed?.Invoke();
        }

        private void Update()
        {
            if (_balance == null || GameContext.Match == null || !GameContext.Match.IsRunning)
            {
                return;
            }

            _growthTimer -= Time.deltaTime;
            if (_growthTimer > 0f)
            {
                return;
            }

            // Adding the interval back keeps the growth rate steady when a frame overshoots.
            _growthTimer += _balance.FollowerGrowthIntervalSeconds;
            int growth = _balance.BaseFollowerGrowthPerTick + GrowthBonusPerTick;
            int freeCapacity = Capacity - Total;
            if (growth > 0 && freeCapacity > 0)
            {
                // Growth is capped at the free capacity so followers never go over Capacity. New
                // followers arrive free; the player assigns them.
                _baseFollowers += Mathf.Min(growth, freeCapacity);
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Moves followers between the free pool and the mine: adding needs a free follower and a
        /// free miner slot, removing needs a miner.
        /// </summary>
        public bool TryAdjustMining(int delta)
        {
            if (!CanAdjust(Mining, MinerSlots, delta))
            {
                return false;
            }

            Mining += delta;
            Changed?.Invoke();
            return true;
        }

        public bool TryAdjustTraining(int delta)
        {
            if (!CanAdjust(Training, TrainerSlots, delta))
            {
                return false;
            }

            Training += delta;
            Changed?.Invoke();
            return true;
        }

        /// <summary>
        /// Locks free followers as builders for a construction. Fails, locking nothing, when fewer
        /// than count followers are free.
        /// </summary>
        public bool TryLockBuilders(int count)
        {
            if (Available < count)
            {
                return false;
            }

            BuildingLocked += count;
            Changed?.Invoke();
            return true;
        }

        /// <summary>
        /// Returns builders to the free pool; releasing more than are locked stops at zero.
        /// </summary>
        public void ReleaseBuilders(int count)
        {
            BuildingLocked = Mathf.Max(0, BuildingLocked - Mathf.Max(0, count));
            Changed?.Invoke();
        }

        public void AddBuildingContribution(BuildingDefinition definition, int level)
        {
            ApplyContribution(definition, level, 1);
            Trim();
            Changed?.Invoke();
        }

        public void RemoveBuildingContribution(BuildingDefinition definition, int level)
        {
            ApplyContribution(definition, level, -1);
            Trim();
            Changed?.Invoke();
        }

        /// <summary>
        /// Takes away what the previous level gave and adds what the new level gives, so add and
        /// remove stay balanced by level.
        /// </summary>
        public void ChangeBuildingContribution(BuildingDefinition definition, int previousLevel, int newLevel)
        {
            ApplyContribution(definition, previousLevel, -1);
            ApplyContribution(definition, newLevel, 1);
            Trim();
            Changed?.Invoke();
        }

        /// <summary>
        /// Fed the player's outpost count by OutpostService.
        /// </summary>
        public void SetOutpostCount(int count)
        {
            _outposts = Mathf.Max(0, count);
            Trim();
            Changed?.Invoke();
        }

        private void ApplyContribution(BuildingDefinition definition, int level, int sign)
        {
            MinerSlots += sign * definition.GetMinerSlots(level);
            TrainerSlots += sign * definition.GetTrainerSlots(level);
            _capacityBonus += sign * definition.GetFollowerCapacityBonus(level);
            GrowthBonusPerTick += sign * definition.GetFollowerGrowthBonus(level);
        }

        private bool CanAdjust(int current, int slots, int delta)
        {
            if (delta > 0)
            {
                return Available >= delta && current + delta <= slots;
            }

            return delta < 0 && current + delta >= 0;
        }

        /// <summary>
        /// Miners and trainers that lost their slot go back to the pool. If the followers
        /// themselves shrank (an outpost lost), trainers are released first, then miners; builders
        /// stay on their construction.
        /// </summary>
        private void Trim()
        {
            Mining = Mathf.Min(Mining, MinerSlots);
            Training = Mathf.Min(Training, TrainerSlots);
            int excess = Mining + Training + BuildingLocked - Total;
            if (excess <= 0)
            {
                return;
            }

            int trainersReleased = Mathf.Min(Training, excess);
            Training -= trainersReleased;
            Mining = Mathf.Max(0, Mining - (excess - trainersReleased));
        }
    }
}
