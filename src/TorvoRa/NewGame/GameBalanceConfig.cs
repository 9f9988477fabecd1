/*
 * An inspector-edited asset of match tuning values, read through get-only properties by the
 * economy, follower, wave, unit and outpost code. The Min and Range attributes bound only values
 * entered in the inspector; code reading a property gets whatever the asset holds. The five role
 * spawn delays stay private and are handed out by role through GetRoleSpawnDelay.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Match-wide numbers: economy, followers, waves, targeting and outposts.
    /// </summary>
    public sealed class GameBalanceConfig : ScriptableObject
    {
        [Header("Start")]
        [SerializeField, Min(0)] private int startGold = 180;
        [SerializeField, Min(0)] private int startFollowers = 4;
        [SerializeField, Min(0)] private int startFollowerCapacity = 8;

        [Header("Income")]
        [SerializeField, Min(0.1f)] private float incomeTickSeconds = 5f;
        [SerializeField, Min(0)] private int baseGoldPerTick = 10;
        [SerializeField, Min(0)] private int minerGoldPerTick = 4;
        [SerializeField, Min(0)] private int outpostGoldPerTick = 5;

        [Header("Followers")]
        [SerializeField, Min(0.1f)] private float followerGrowthIntervalSeconds = 20f;
        [SerializeField, Min(0)] private int baseFollowerGrowthPerTick = 1;
        /// <summary>
        /// Each owned outpost adds this many followers to the total and the same number to
        /// capacity.
        /// </summary>
        [SerializeField, Min(0)] private int outpostFollowerBonus = 1;
        /// <summary>
        /// Fraction cut from the spawn delay per trainer; with the defaults, 4 trainers give 0.2,
        /// while 8 would give 0.4 but stop at the 0.3 cap, for a multiplier of 0.7.
        /// </summary>
        [SerializeField, Min(0f)] private float trainerSpeedBonusPerFollower = 0.05f;
        /// <summary>
        /// The Range tops out at 0.6, which matches the 0.4 floor FollowerService puts on its
        /// multiplier.
        /// </summary>
        [SerializeField, Range(0f, 0.6f)] private float maxWaveIntervalReduction = 0.3f;

        [Header("Waves")]
        [SerializeField, Min(5f)] private float waveIntervalSeconds = 35f;
        [SerializeField, Min(0f)] private float spawnLockSeconds = 2f;
        // 0 or less means no cap.
        [SerializeField] private int maxPermanentSlotsPerUnitPerLane = 6;
        [SerializeField, Range(0f, 1f)] private float permanentSlotSellRefund = 1f;
        [SerializeField, Min(0f)] private float unitSpawnSpacingSeconds = 0.45f;
        // Delay of each role from the start of a lane's spawn list (front line first).
        [SerializeField, Min(0f)] private float frontSpawnDelay;
        [SerializeField, Min(0f)] private float heavyFrontSpawnDelay = 0.5f;
        [SerializeField, Min(0f)] private float supportSpawnDelay = 1f;
        [SerializeField, Min(0f)] private float rangedSpawnDelay = 1.5f;
        [SerializeField, Min(0f)] private float siegeSpawnDelay = 2.5f;

        [Header("Units")]
        [SerializeField, Min(0.25f)] private float targetScanInterval = 0.35f;

        [Header("Outposts")]
        [SerializeField, Min(0.5f)] private float outpostCaptureRadius = 5.5f;
        [SerializeField, Min(0.2f)] private float outpostCaptureSeconds = 2.5f;
        /// <summary>
        /// Both decay multipliers are fractions from 0 to 1; by default the contested one, 0.05, is
        /// a quarter of the empty one, 0.2.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float outpostEmptyDecayMultiplier = 0.2f;
        [SerializeField, Range(0f, 1f)] private float outpostContestedDecayMultiplier = 0.05f;
        [SerializeField, Min(0.05f)] private float outpostScanInterval = 0.25f;

        public int StartGold => startGold;
        public int StartFollowers => startFollowers;
        public int StartFollowerCapacity => startFollowerCapacity;
        public float IncomeTickSeconds => incomeTickSeconds;
        public int BaseGoldPerTick => baseGoldPerTick;
        public int MinerGoldPerTick => minerGoldPerTick;
        public int OutpostGoldPerTick => outpostGoldPerTick;
        public float FollowerGrowthIntervalSeconds => followerGrowthIntervalSeconds;
        public int BaseFollowerGrowthPerTick => baseFollowerGrowthPerTick;
        public int OutpostFollowerBonus => outpostFollowerBonus;
        public float TrainerSpeedBonusPerFollower => trainerSpeedBonusPerFollower;
        public float MaxWaveIntervalReduction => maxWaveIntervalReduction;
        public float WaveIntervalSeconds => waveIntervalSeconds;
        public float SpawnLockSeconds => spawnLockSeconds;
        public int MaxPermanentSlotsPerUnitPerLane => maxPermanentSlotsPerUnitPerLane;
        public float PermanentSlotSellRefund => permanentSlotSellRefund;
        public float UnitSpawnSpacingSeconds => unitSpawnSpacingSeconds;
        public float TargetScanInterval => targetScanInterval;
        public float OutpostCaptureRadius => outpostCaptureRadius;
        public float OutpostCaptureSeconds => outpostCaptureSeconds;
        public float OutpostEmptyDecayMultiplier => outpostEmptyDecayMultiplier;
        public float OutpostContestedDecayMultiplier => outpostContestedDecayMultiplier;
        public float OutpostScanInterval => outpostScanInterval;

        public float GetRoleSpawnDelay(UnitRole role)
        {
            switch (role)
            {
                case UnitRole.Front: return frontSpawnDelay;
                case UnitRole.HeavyFront: return heavyFrontSpawnDelay;
                case UnitRole.Support: return supportSpawnDelay;
                case UnitRole.Ranged: return rangedSpawnDelay;
                case UnitRole.Siege: return siegeSpawnDelay;
                // Any role not listed above spawns with no delay.
                default: return 0f;
            }
        }
    }
}
