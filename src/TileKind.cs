/// <summary>
/// Kind of a board piece: tiles, wrappers (over a cell) and underlays (under a cell) share this
/// enum. The numbers are the bytes of the stage data presets and the kind part of the clear
/// condition and spawn keys (kind * 100 + colour), so they must stay as they are. 0 is an empty
/// preset cell. Kinds from 99 up are made only in play (combined specials, helper kinds) and are
/// hidden in the stage editor.
/// </summary>
public enum TileKind
{
    none = 0,

    // Coloured tiles a tap matches
    normal = 1,
    normal_colorchanger = 2,
    normal_timebomb = 3,

    // Specials made from big matches (the clear condition counts both missiles as etc_missile)
    special_horizontal = 4,
    special_vertical = 5,
    etc_missile = 6,
    special_bomb = 7,
    special_colorcube = 8,

    // A cell filled with a random tile from the stage's spawn table
    failExp = 9,

    // Obstacles
    MultilayeredHeavyObject = 10,
    Ice = 11,
    ColorLightObject = 12,
    MultilayeredLightObject = 13,
    SinglelayeredHeavyObject = 14,
    DurableLightObject = 15,
    normal_locationChanger = 16,
    MergeObject = 17,
    NormalLightObject = 18,
    MagicBox = 19,

    // Wrappers
    UpperlayerWrap = 20,
    Fence = 21,

    // Underlays
    ConveyorBelt = 22,
    ConveyorBeltPortal = 23,
    UnderlayerBoard = 24,
    UnderlayerItemMaker = 25,

    obstacle_locationChanger = 26,

    // Generators and switches
    IceMaker = 27,
    BalloonMaker = 28,
    WrapMaker = 29,
    ObjectMaker = 30,
    Lever = 31,
    Switch = 32,

    // Collectible that leaves the board at the bottom
    DropObject = 33,

    UnderlayerObject = 35,
    BigMultilayeredObject = 36,
    ItemMaker = 41,

    // Spawns magic-hat tiles into the empty cells below it
    etc_tileSpawner = 44,

    // Editor only: the clear condition slot that removes a goal
    Trash = 99,

    // Made in play only
    special_cross = 100,
    special_supercube = 101,
    special_bombcube = 102,
    special_missilecube = 103,
    special_superbomb = 104,
    special_bombmissile = 105,

    // Skill and overlay helper kinds
    etc_randomSpecial = 110,
    etc_allnormals = 111,
    etc_highlight = 112,
}

/// <summary>
/// Tile colour. 0 is no colour and 1 a colour picked at random when the tile is made; the six
/// paintable colours start at 2 (the magic hat's buttons 0..5 give colours 2..7). nonColor is the
/// clear-condition colour for "any colour". Values stay below 100 for the kind * 100 + colour keys.
/// </summary>
public enum TileColorInfo
{
    none = 0,
    random = 1,
    Red = 2,
    Orange = 3,
    Yellow = 4,
    Green = 5,
    Blue = 6,
    Purple = 7,
    nonColor = 8,
}

/// <summary>
/// Corner pieces of a conveyor belt (the belt's m_count). The first letter is the side the belt
/// leaves by, the second the side it bends from: RT and RB move right, LT and LB left, TR and TL
/// up, BR and BL down. Counts 0..3 are the straight belts right, left, up and down.
/// </summary>
public enum DirectionSide
{
    RT = 4,
    LT = 5,
    RB = 6,
    LB = 7,
    TR = 8,
    TL = 9,
    BR = 10,
    BL = 11,
}

/// <summary>
/// What destroyed a tile, wrapper or underlay. A super cube (SuperOrb) pulls the pieces in itself
/// and sends no goal trail; an item creation slides the matched tiles into the new item.
/// </summary>
public enum DestroyBy
{
    Default = 0,
    SuperOrb = 1,
    ItemCreation = 2,
}
