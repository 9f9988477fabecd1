namespace TorvoRa.NewGame
{
    /// <summary>
    /// The AI's purse and workers for a build it pays for (EnemyWaveDirector).
    /// </summary>
    public interface IConstructionEconomy
    {
        bool TrySpendConstructionGold(int amount);
        void RefundConstructionGold(int amount);
        bool TryLockConstructionWorkers(int workers);
        void ReleaseConstructionWorkers(int workers);
        void NotifyConstructionCompleted(BuildingDefinition building, TowerDefinition tower);
    }
}
