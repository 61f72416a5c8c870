using System.Collections.Generic;
using ProtoBuf;

namespace ProtoBufClientData
{
    /// <summary>
    /// Root of StageData.bytes: the data version and every normal stage.
    /// </summary>
    [ProtoContract]
    public class StageSpecInfo
    {
        [ProtoMember(1)]
        public int version;

        [ProtoMember(2)]
        public List<StageSpec> Specs = new List<StageSpec>();
    }

    /// <summary>
    /// One stage as the editor saves it. The presets are row-major byte arrays of Row * Column
    /// cells: tile kind, colour and count, the wrapper over each cell with its count, and the
    /// underlay under it with its count.
    /// </summary>
    [ProtoContract]
    public class StageSpec
    {
        [ProtoMember(1)] public int Number;
        [ProtoMember(2)] public int Column;
        [ProtoMember(3)] public int Row;
        [ProtoMember(4)] public int MoveLimit;
        [ProtoMember(5)] public int ScoreLimit;
        [ProtoMember(6)] public int TileWidth;
        [ProtoMember(7)] public int TileHeight;
        [ProtoMember(8)] public int Star1Score;
        [ProtoMember(9)] public int Star2Score;
        [ProtoMember(10)] public int Star3Score;
        [ProtoMember(11)] public int StarMaxScore;

        [ProtoMember(12)] public ClearCondition clearCondition = new ClearCondition();

        // What new tiles are drawn from, with weights
        [ProtoMember(13)] public List<TileInfo> SpawnableTileInfos = new List<TileInfo>();
        // Per column, the indexes into SpawnableTileInfos that column may spawn (a column without a
        // key spawns from the whole list)
        [ProtoMember(14)] public Dictionary<int, List<int>> SpawnableTileInfoIndexByColumn;
        [ProtoMember(15)] public List<TileLimit> SpawnTileLimits;
        // What magic boxes, silos, item makers and spawners make, with weights
        [ProtoMember(16)] public List<TileInfo> MagicHatTileInfos;

        [ProtoMember(17)] public byte[] TileKindPreset;
        [ProtoMember(18)] public byte[] TileColorPreset;
        [ProtoMember(19)] public byte[] TileCountPreset;
        [ProtoMember(20)] public byte[] TileWrapperPreset;
        [ProtoMember(21)] public byte[] TileWrapperCountPreset;
        [ProtoMember(22)] public byte[] TileUnderlayPreset;
        [ProtoMember(23)] public byte[] TileUnderlayCountPreset;

        [ProtoMember(24)] public List<Portal> PortalList = new List<Portal>();
        [ProtoMember(25)] public List<MultiTile> MultiTiles;
        [ProtoMember(26)] public List<UnderlayObjectData> UnderlayObjects;
    }

    /// <summary>
    /// A tile kind and colour (as their enum numbers) with a count, and a weight when it is an
    /// entry of a spawn table. A value type: assigning one copies it (the stage editor's
    /// setCurrentTile and the magic hat's random-colour entry rely on that).
    /// </summary>
    [ProtoContract]
    public struct TileInfo
    {
        [ProtoMember(1)] public int kind;
        [ProtoMember(2)] public int color;
        [ProtoMember(3)] public byte count;
        [ProtoMember(4)] public int probability;

        public TileInfo(int kind, int color, byte count)
            : this(kind, color, count, 0)
        {
        }

        public TileInfo(int kind, int color, byte count, int probability)
        {
            this.kind = kind;
            this.color = color;
            this.count = count;
            this.probability = probability;
        }
    }

    /// <summary>
    /// Most tiles of a kind and colour on the board at once, and in the whole stage (0 is no limit).
    /// </summary>
    [ProtoContract]
    public class TileLimit
    {
        [ProtoMember(1)] public int kind;
        [ProtoMember(2)] public int color;
        [ProtoMember(3)] public byte maxInBoard;
        [ProtoMember(4)] public byte maxInStage;
    }

    /// <summary>
    /// One end of a portal pair: tiles that fall into the In cell come out of the Out cell with the
    /// same ID.
    /// </summary>
    [ProtoContract]
    public class Portal
    {
        public enum Type
        {
            In = 0,
            Out = 1,
        }

        [ProtoMember(1)] public int ID;
        [ProtoMember(2)] public int Row;
        [ProtoMember(3)] public int Column;
        [ProtoMember(4)] public Type PortalType;

        public bool IsLocatedIn(int row, int column)
        {
            return Row == row && Column == column;
        }
    }

    /// <summary>
    /// A big object covering a rectangle of cells, destroyed after Count hits.
    /// </summary>
    [ProtoContract]
    public class MultiTile
    {
        [ProtoMember(1)] public int ID;
        [ProtoMember(2)] public int Count;
        [ProtoMember(3)] public int TopLeftRow;
        [ProtoMember(4)] public int TopLeftColumn;
        [ProtoMember(5)] public int BottomRightRow;
        [ProtoMember(6)] public int BottomRightColumn;
    }

    /// <summary>
    /// A picture hidden under a rectangle of underlays, revealed when they are all gone.
    /// </summary>
    [ProtoContract]
    public class UnderlayObjectData
    {
        [ProtoMember(1)] public int ID;
        [ProtoMember(2)] public int TopLeftRow;
        [ProtoMember(3)] public int TopLeftColumn;
        [ProtoMember(4)] public int BottomRightRow;
        [ProtoMember(5)] public int BottomRightColumn;
        [ProtoMember(6)] public int SizeID;
        [ProtoMember(7)] public int SpriteID;
    }

    /// <summary>
    /// The goals of a stage: count to clear, keyed by kind * 100 + colour.
    /// </summary>
    [ProtoContract]
    public class ClearCondition
    {
        [ProtoMember(1)]
        public Dictionary<int, int> m_clearConditionDictionary = new Dictionary<int, int>();

        public static int GetKey(int kind, int color)
        {
            return kind * 100 + color;
        }

        public static int GetKind(int key)
        {
            return key / 100;
        }

        public static int GetColorInfo(int key)
        {
            return key % 100;
        }

        public void Clear()
        {
            m_clearConditionDictionary.Clear();
        }
    }
}
