/// <summary>
/// State of a stage in play. OnInputEnd routes taps by it: Playing and Tutorial to the board,
/// UseItem and ItemWaiting to the armed booster; other states drop taps.
/// </summary>
public enum GameState
{
    Ready = 0,
    StartItemSetting,
    StartSkill,
    Playing,
    Tutorial,
    UseItem,
    ItemWaiting,
    ItemProcessing,
    ItemDisplaying,
    SkillProcessing,
    Clear,
    GameOver,
    Invalid,
}

/// <summary>
/// In-game items. The numbers are the server item IDs: the five booster toggles are 1..5
/// (UIGame maps toggle i to i + 1), the three starter items 6..8 (UIStagePopup's first starter ID
/// is 6), and items up to kItemRefresh are game items reported on use.
/// </summary>
public enum IngameItemType
{
    none = 0,
    hammer = 1,
    magicWand = 2,
    cupid = 3,
    magicHat = 4,
    mirrorBall = 5,
    startMissile = 6,
    startBomb = 7,
    startColorCube = 8,
    horizontalClear = 9,
    verticalClear = 10,
    kItemRefresh = 11,
    kItemNormalGachaCoupon = 12,
    kItemEventGachaCoupon = 13,
}

/// <summary>
/// Skill kinds, read by name from the Skill table; SkillDataStorage makes the Skill subclass.
/// </summary>
public enum SkillType
{
    generateNormal = 0,
    removeNormal,
    generateWrapper,
    removeWrapper,
    addmove,
    removeRandom,
}

/// <summary>
/// When a skill fires, read by name from the Skill table: turn (passive, by chance each turn),
/// start (by chance when the stage starts) or manual (the button, once charged).
/// </summary>
public enum InvokeType
{
    none = 0,
    turn,
    start,
    manual,
}

/// <summary>
/// What a skill acts on.
/// </summary>
public enum AffectTo
{
    TileNormal = 0,
    TileWrapper,
    TileRandom,
    Etc,
}
