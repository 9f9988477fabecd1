using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Start of the game scene. Runs before every other Awake so the game context is complete
    /// before anything reads it: OutpostController reads the balance in Awake, and the panels
    /// subscribe once in Start and never retry.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    [DisallowMultipleComponent]
    public sealed class GameBootstrap : MonoBehaviour
    {
        private const string ContentResourceName = "GameContentCatalog";
        private const string BalanceResourceName = "GameBalanceConfig";

        [SerializeField] private GameContentCatalog content;
        [SerializeField] private GameBalanceConfig balance;

        private void Awake()
        {
            if (content == null)
            {
                content = Resources.Load<GameContentCatalog>(ContentResourceName);
            }

            if (balance == null)
            {
                balance = Resources.Load<GameBalanceConfig>(BalanceResourceName);
            }

            GameContext.Content = content;
            GameContext.Balance = balance;
            GameContext.Audio = FindFirstObjectByType<GameAudioService>();
            GameContext.Match = FindFirstObjectByType<MatchService>();
            GameContext.Economy = FindFirstObjectByType<EconomyService>();
            GameContext.Followers = FindFirstObjectByType<FollowerService>();
            GameContext.LaneSelection = FindFirstObjectByType<LaneSelectionService>();
            GameContext.Waves = FindFirstObjectByType<WaveDirector>();
            GameContext.EnemyWaves = FindFirstObjectByType<EnemyWaveDirector>();
            GameContext.Outposts = FindFirstObjectByType<OutpostService>();
            GameContext.Build = FindFirstObjectByType<BuildService>();
            GameContext.Upgrades = FindFirstObjectByType<UpgradeService>();
            GameContext.Vfx = FindFirstObjectByType<VfxService>();
            GameContext.Pool = FindFirstObjectByType<PoolService>();
            GameContext.UnitSpawner = FindFirstObjectByType<UnitSpawner>();

            // The building set is static across scenes, so a new match starts it empty.
            BuildingRuntime.ResetRegistry();
            // Outposts register in their Start, which comes after this.
            GameContext.Outposts?.Initialize();
            // Followers first: the economy reads the miners for its income.
            GameContext.Followers?.Initialize(balance);
            GameContext.Economy?.Initialize(balance, GameContext.Followers);
            // The directors read the hub (followers, upgrades, balance) while initialising.
            GameContext.Waves?.Initialize(balance);
            GameContext.EnemyWaves?.Initialize();
            FindFirstObjectByType<BattleAudioDirector>()?.Initialize(GameContext.Audio);

            GameContext.MarkReady();
        }

        private void OnDestroy()
        {
            GameContext.Clear();
        }
    }
}
