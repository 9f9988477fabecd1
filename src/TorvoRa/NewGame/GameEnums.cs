namespace TorvoRa.NewGame
{
    /// <summary>
    /// Player comes first, so default(Team) is Player; "nobody" is Neutral.
    /// </summary>
    public enum Team
    {
        Player,
        Enemy,
        Neutral
    }

    /// <summary>
    /// Both wave directors loop over every value, so no None value exists.
    /// </summary>
    public enum LaneId
    {
        Top,
        Mid,
        Bottom
    }

    public enum UnitRole
    {
        Front,
        HeavyFront,
        Support,
        Ranged,
        Siege
    }

    public enum TargetCategory
    {
        Unit,
        Tower,
        Building,
        Base,
        Altar
    }

    public enum ArmorType
    {
        Heavy,
        Medium,
        Unarmored,
        Fortified
    }

    public enum DamageType
    {
        Normal,
        Pierce,
        Magic,
        Siege
    }

    public enum BuildingKind
    {
        Mine,
        Barracks,
        Forge,
        FollowersHouse,
        Decorative
    }

    public enum SlotKind
    {
        Building,
        Tower,
        Mine
    }

    /// <summary>
    /// Single is the default: one target per shot, range capped at 7.5.
    /// </summary>
    public enum TowerMode
    {
        Single,
        Splash,
        SlowAura
    }

    public enum EnemyDifficulty
    {
        Easy,
        Hard
    }

    public enum UiGlobalIcon
    {
        Gold,
        Hammer,
        Followers,
        Plus,
        Minus,
        RingWhite,
        RingBlue
    }

    public enum UiThemeSpriteRole
    {
        TopBar,
        BottomBar,
        LargePanel,
        UnitCard,
        ButtonNormal,
        ButtonSelected,
        ButtonDisabled,
        CircleNormal,
        CircleSelected
    }
}
