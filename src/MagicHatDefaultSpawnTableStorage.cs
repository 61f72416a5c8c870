using System.Collections.Generic;

/// <summary>
/// The shared magic hat spawn table, used by stages that have no magic hat table of their own.
/// Each row is a tile kind, a colour, a count and a weight.
/// </summary>
public class MagicHatDefaultSpawnTableStorage : ElneFen.Logic.LogicDataStorageBase
{
    private const string m_kPlistFileName = "MagicHatDefaultSpawnTable";
    private List<ProtoBufClientData.TileInfo> m_tileInfoList;
    private int m_sumOfProbability;

    /// <summary>
    /// With local data the file name is prefixed with path. Otherwise only the bare name is passed
    /// and path is not used.
    /// </summary>
    public MagicHatDefaultSpawnTableStorage(string path, bool useLocalData = false)
    {
        setDataType(useLocalData);

        if (m_useLocalData)
        {
            Load(path + m_kPlistFileName);
        }
        else
        {
            Load(m_kPlistFileName);
        }
    }

    /// <summary>
    /// Rows are kept in key order. kind and color are enum names, read with Enum.Parse as in the
    /// skill table.
    /// </summary>
    public override void Load(ElneFen.Data.PList plist)
    {
        m_tileInfoList = new List<ProtoBufClientData.TileInfo>();
        m_sumOfProbability = 0;

        foreach (var pair in plist)
        {
            var row = (ElneFen.Data.PList)pair.Value;
            var tileInfo = new ProtoBufClientData.TileInfo(
                (int)System.Enum.Parse(typeof(TileKind), (string)row["kind"]),
                (int)System.Enum.Parse(typeof(TileColorInfo), (string)row["color"]),
                (byte)(int)row["count"],
                (int)row["probability"]);

            m_tileInfoList.Add(tileInfo);
            m_sumOfProbability += tileInfo.probability;
        }
    }

    /// <summary>
    /// Picks a row by weight. A random colour is replaced by a colour the current stage can spawn;
    /// the pick is a copy, so the table keeps its random entry.
    /// </summary>
    public ProtoBufClientData.TileInfo GetRandomTileInfoCreatedByMagicHatDefault()
    {
        int randomValue = UnityEngine.Random.Range(0, m_sumOfProbability);
        int accumulatedValue = 0;

        foreach (var tileInfo in m_tileInfoList)
        {
            accumulatedValue += tileInfo.probability;

            if (randomValue < accumulatedValue)
            {
                int color = tileInfo.color;
                if (color == (int)TileColorInfo.random)
                {
                    TileColorInfo randomColor;
                    GameManager.Instance.GetRandomColorBasedOnSpawnableInfo(out randomColor);
                    color = (int)randomColor;
                }

                return new ProtoBufClientData.TileInfo(tileInfo.kind, color, tileInfo.count, tileInfo.probability);
            }
        }

        return new ProtoBufClientData.TileInfo((int)TileKind.none, (int)TileColorInfo.none, 0, 0);
    }
}
