namespace TorvoRa.NewGame
{
    /// <summary>
    /// Spawn-time multipliers for a unit; default is all zeros, so spawners start from Identity.
    /// </summary>
    public struct UnitStatModifiers
    {
        public float DamageMultiplier;
        public float HealthMultiplier;
        public float RangeMultiplier;
        public float HealMultiplier;
        public float MoveSpeedMultiplier;

        public static UnitStatModifiers Identity => new UnitStatModifiers
        {
            DamageMultiplier = 1f,
            HealthMultiplier = 1f,
            RangeMultiplier = 1f,
            HealMultiplier = 1f,
            MoveSpeedMultiplier = 1f
        };
    }
}
