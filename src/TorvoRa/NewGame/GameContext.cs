using System;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Static hub of the game scene's services. GameBootstrap fills it in Awake, before any other
    /// Awake or Start, and clears it when the scene goes; every caller null-checks it, so scenes
    /// without a bootstrap (the main menu) simply see empty services.
    /// </summary>
    public static class GameContext
    {
        public static GameAudioService Audio { get; internal set; }
        public static MatchService Match { get; internal set; }
        public static EconomyService Economy { get; internal set; }
        public static FollowerService Followers { get; internal set; }
        public static GameBalanceConfig Balance { get; internal set; }
        public static LaneSelectionService LaneSelection { get; internal set; }
        public static WaveDirector Waves { get; internal set; }
        public static EnemyWaveDirector EnemyWaves { get; internal set; }
        public static OutpostService Outposts { get; internal set; }
        public static GameContentCatalog Content { get; internal set; }
        public static BuildService Build { get; internal set; }
        public static UpgradeService Upgrades { get; internal set; }
        public static VfxService Vfx { get; internal set; }
        public static PoolService Pool { get; internal set; }
        public static UnitSpawner UnitSpawner { get; internal set; }
        public static bool IsReady { get; private set; }

        public static event Action Ready;

        internal static void MarkReady()
        {
            IsReady = true;
            Ready?.Invoke();
        }

        /// <summary>
        /// The class is static, so it outlives the scene; clearing drops the destroyed services and
        /// any Ready handler left behind.
        /// </summary>
        internal static void Clear()
        {
            Audio = null;
            Match = null;
            Economy = null;
            Followers = null;
            Balance = null;
            LaneSelection = null;
            Waves = null;
            EnemyWaves = null;
            Outposts = null;
            Content = null;
            Build = null;
            Upgrades = null;
            Vfx = null;
            Pool = null;
            UnitSpawner = null;
            IsReady = false;
            Ready = null;
        }
    }
}
