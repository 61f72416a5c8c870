/*
 * Loads stage definitions from a protobuf-serialized text asset into a singleton manager and wraps
 * each record in a StageSpec that answers board and spawn queries. StageManager.Initialize takes
 * the asset from the inspector field or an asset bundle and hands it to LoadData, which builds and
 * initializes one StageSpec per record; Initialize then clamps the playable stage count. StageSpec
 * reads and writes straight through to its protobuf record, and its weighted random pickers depend
 * on probability sums cached by StageSpec.Initialize, so that call must come before any sampling.
 * Board presets are flat byte arrays indexed as row * Column + column. CountbaseAnimateTileView
 * shows a tile's count through an animator parameter instead of sprites.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using PelbeLor.Library;
using BPProtocol;

#region StageManager

/// <summary>
/// Singleton that owns the loaded stage specs, the playable stage and map limits, and the current
/// stage type and number.
/// </summary>
public class StageManager : TMonoSingleton<StageManager>
{
    public const int kMaxClearConditionNum = 4;
    #region member
    /// <summary>
    /// LoadData appends to this list without clearing it, so loading twice leaves duplicate stage
    /// numbers and GetStageSpec then returns the first match.
    /// </summary>
    private List<StageSpec>	m_stageSpecs	= new List<StageSpec>();

    /// <summary>
    /// Set only in Initialize as the number of complete 15-stage maps within the playable stage
    /// count.
    /// </summary>
    private int m_mapMaxIndex;
    private int m_totalstages;
    private PlayType	m_currentStageType;
    private int m_currentStageNum;
    /// <summary>
    /// Filled from the asset's version field in LoadData.
    /// </summary>
    private int m_version;
	/// <summary>
	/// Public, so Unity can assign it in the inspector; when it is left null, Initialize loads it
	/// from the asset bundle.
	/// </summary>
	public TextAsset	m_stageDataTextAsset;
    #endregion

    #region property
    public List<StageSpec> StageSpecs { get { return m_stageSpecs; } }
    public int MapMaxIndex { get { return m_mapMaxIndex; } }
    public int TotalStages { get { return m_totalstages; } }
    public PlayType CurrentStageType { get { return m_currentStageType; } }

    public void SetCurrentStageType(PlayType stageType)
    {
        m_currentStageType = stageType;
    }

    public int CurrentStageNum { get { return m_currentStageNum; } }
    #endregion

    #region mono
    /// <summary>
    /// LoadData must run before the clamp below because the clamp uses the spec count. Example: 10
    /// map packs allow 150, 140 specs are loaded and LastStage is 200, so TotalStages is 140 and
    /// MapMaxIndex is 140 / 15 = 9. Integer division drops the partial last map.
    /// </summary>
    public override void Initialize()
    {
        if (m_stageDataTextAsset == null)
        {
            m_stageDataTextAsset = AssetBundleDownLoader.Instance.GetAsset<TextAsset>("stagedata"
               , "StageData");
        }
        LoadData(m_stageDataTextAsset);


        // Uses the smallest of three limits: 15 stages per map pack, the number of loaded specs,
        // and the configured last stage.
        m_totalstages = Mathf.Min((LogicDataManager.Instance.StageMapDataStorage.StageMapDataPack.Count * 15), m_stageSpecs.Count, LogicDataManager.Instance.GameConstantsDataStorage.GameConstantsData.LastStage);
        m_mapMaxIndex = m_totalstages / 15;
        // Each initialization resets the current stage to 1 but keeps the current stage type.
        m_currentStageNum = 1;
    }



    /// <summary>
    /// Has an empty body, so calling it persists nothing.
    /// </summary>
    public void SaveData()
    {
    }
    #endregion
    #region publicMethod
    /// <summary>
    /// 매니저에서 사용할 스테이지 스펙 리스트는
    /// 무조건 이곳에서 로드하도록 한다.
    /// </summary>
    public bool LoadData(TextAsset textAsset)
    {

        // Returns true on every path that runs to the end. Every StageSpec is initialized as it is
        // added, which the sampling methods require.
        using (MemoryStream ms = new MemoryStream(textAsset.bytes))
        {
            var _compiler = new ProtoBufClientData_Compiler();
            var allData = (ProtoBufClientData.StageSpecInfo)_compiler.Deserialize(ms, null, typeof(ProtoBufClientData.StageSpecInfo));
            var stageEnum = allData.Specs.GetEnumerator();
            m_version = allData.version;
            {
                while (stageEnum.MoveNext())
                {
                    var data = stageEnum.Current;
                    StageSpec stageSpec = new StageSpec(data);
                    // Caches the per-spec probability sums. Without this call the spawn pickers
                    // find null dictionaries or zero sums.
                    stageSpec.Initialize();
                    m_stageSpecs.Add(stageSpec);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Linear search by stage number, so the first matching spec wins. A missing number logs a
    /// warning and returns null, which callers must handle.
    /// </summary>
    public StageSpec GetStageSpec(int stageNum)
    {
        StageSpec spec = m_stageSpecs.Find((StageSpec stageSpec) =>
        {
            return stageSpec.Number == stageNum;
        });

        if (spec == null)
        {
            Logger.LogWarning("stage Num : " + stageNum + " doesn't exists!");
        }

        return spec;
    }

    /// <summary>
    /// Sets type and number together, unlike SetCurrentStageType, which leaves the number
    /// unchanged.
    /// </summary>
    public void SetCurrentStageNum(PlayType type, int stageNum)
    {
        m_currentStageType = type;
        m_currentStageNum = stageNum;
    }

    /// <summary>
    /// Adds up the normal-stage star tiers over the inclusive range startStage..endStage and
    /// compares the total with needStar. Example: stages 1..15 with 2 stars each give 30, which
    /// passes a needStar of 30. The dictionary indexer throws if the number has no entry.
    /// </summary>
    public bool CheckBonusStageStarRate(int bonusStageNum)
    {
        var bonusStageData = LogicDataManager.Instance.BonusStageDataStorage.BonusStageDataDict[bonusStageNum];
        int starTierSum = 0;

        for (int i = bonusStageData.startStage; i <= bonusStageData.endStage; i++)
        {
            starTierSum += ClientDataManager.Instance.GetStarTier(BPProtocol.PlayType.StageTypeNormal, i);		//	보너스층이 되기 위해 별 개수를 채워야 하는 것은 일반 스테이지의 합.
        }
        return starTierSum >= bonusStageData.needStar;
    }

    /// <summary>
    /// Does the same inclusive sum as CheckBonusStageStarRate, but returns the total and keys
    /// BonusStageDataDict by the map index.
    /// </summary>
    public int GetStageMapStarTier(int mapIndex)
    {
        var bonusStageData = LogicDataManager.Instance.BonusStageDataStorage.BonusStageDataDict[mapIndex];
        int starTierSum = 0;

        for (int i = bonusStageData.startStage; i <= bonusStageData.endStage; i++)
        {
            starTierSum += ClientDataManager.Instance.GetStarTier(BPProtocol.PlayType.StageTypeNormal, i);		//	보너스층이 되기 위해 별 개수를 채워야 하는 것은 일반 스테이지의 합.
        }
        return starTierSum;
    }
    #endregion

    public override void Destroy()
    {

    }
    /// <summary>
    /// Replaces the list reference without calling Initialize on the new specs and without
    /// recomputing TotalStages or MapMaxIndex.
    /// </summary>
    public void SetStageSpecs(List<StageSpec> specs)
    {
        m_stageSpecs = specs;
    }

    /// <summary>
    /// Returns an empty string for any play type other than the three handled cases.
    /// </summary>
    public string GetPlayTypeString(PlayType pType)
    {
        string typeThemeName = string.Empty;

        switch (pType)
        {
            case PlayType.StageTypeNormal:
                typeThemeName = LogicDataManager.Instance.StringBagStorage.GetString("common.stage.level.normal");
                break;
            case PlayType.StageTypeBonus:
                typeThemeName = LogicDataManager.Instance.StringBagStorage.GetString("common.stage.level.bonus");
                break;
            case PlayType.Event:
                typeThemeName = LogicDataManager.Instance.StringBagStorage.GetString("common.stage.level.event");
                break;
        }

        return typeThemeName;
    }
}
#endregion

#region PlayData
/// <summary>
/// Wraps one protobuf stage record. It adds cached probability tables and lookups for board cells,
/// spawning and magic-hat output.
/// </summary>
[Serializable]
public class StageSpec
{
    #region member
    /// <summary>
    /// Every property reads and writes this same record, so setters change the deserialized data
    /// directly.
    /// </summary>
    private ProtoBufClientData.StageSpec m_protoBufData;

    // 스테이지에서 사용하는 확률 정보를 Initialize()에서 미리 생성해둠.
    int m_sumOfProbability;
    /// <summary>
    /// Sum of the MagicHatTileInfos weights. It stays 0 when that list is null.
    /// </summary>
    int m_sumOfMagicHatProbability;

    // 열별 스폰 확률 미리 캐싱
    Dictionary<int, int> m_sumOfSpawnProbabilityByColumn;

    /// <summary>
    /// Total spawn weight per tile kind, paired with m_spawnableTileInfoByKind, which holds that
    /// kind's entries in list order.
    /// </summary>
    Dictionary<TileKind, int> m_sumOfProbabilityByKind;
    Dictionary<TileKind, List<ProtoBufClientData.TileInfo>> m_spawnableTileInfoByKind;
    #endregion

    /// <summary>
    /// 프로토버프 데이터로부터 초기화를 한다.
    /// </summary>
    /// <param name="protoBufData"></param>
    public StageSpec(ProtoBufClientData.StageSpec protoBufData)
    {
        // Stores the reference without copying, so the wrapper and any other holder of the record
        // share its state.
        m_protoBufData = protoBufData;
    }

    public int Number
    {
        get { return m_protoBufData.Number; }
        set { m_protoBufData.Number = value; }
    }

    public int Column
    {
        get { return m_protoBufData.Column; }
        set { m_protoBufData.Column = value; }
    }

    public int Row
    {
        get { return m_protoBufData.Row; }
        set { m_protoBufData.Row = value; }
    }

    public int MoveLimit
    {
        get { return m_protoBufData.MoveLimit; }
        set { m_protoBufData.MoveLimit = value; }
    }

    public int ScoreLimit
    {
        get { return m_protoBufData.ScoreLimit; }
        set { m_protoBufData.ScoreLimit = value; }
    }


    public int TileWidth
    {
        get { return m_protoBufData.TileWidth; }
        set { m_protoBufData.TileWidth = value; }
    }

    public int TileHeight
    {
        get { return m_protoBufData.TileHeight; }
        set { m_protoBufData.TileHeight = value; }
    }

    public int Star1Score
    {
        get { return m_protoBufData.Star1Score; }
        set { m_protoBufData.Star1Score = value; }
    }

    public int Star2Score
    {
        get { return m_protoBufData.Star2Score; }
        set { m_protoBufData.Star2Score = value; }
    }

    public int Star3Score
    {
        get { return m_protoBufData.Star3Score; }
        set { m_protoBufData.Star3Score = value; }
    }

    public int StarMaxScore
    {
        get { return m_protoBufData.StarMaxScore; }
        set { m_protoBufData.StarMaxScore = value; }
    }

    public ProtoBufClientData.ClearCondition ClearCondition
    {
        get { return m_protoBufData.clearCondition; }
        set { m_protoBufData.clearCondition = value; }
    }
    /// <summary>
    /// Initialize and GetRandomSpawnableTileType use this list without a null check.
    /// </summary>
    public List<ProtoBufClientData.TileInfo> SpawnableTileInfos
    {
        get { return m_protoBufData.SpawnableTileInfos; }
        set { m_protoBufData.SpawnableTileInfos = value; }
    }

    /// <summary>
    /// Maps a column to indices into SpawnableTileInfos. Columns without a key fall back to the
    /// stage-wide table.
    /// </summary>
    public Dictionary<int, List<int>> SpawnableTileInfoIndexByColumn
    {
        get { return m_protoBufData.SpawnableTileInfoIndexByColumn; }
        set { m_protoBufData.SpawnableTileInfoIndexByColumn = value; }
    }

    public List<ProtoBufClientData.TileLimit> SpawnTileLimits
    {
        get { return m_protoBufData.SpawnTileLimits; }
        set { m_protoBufData.SpawnTileLimits = value; }

    }
    public List<ProtoBufClientData.TileInfo> MagicHatTileInfos
    {
        get { return m_protoBufData.MagicHatTileInfos; }
        set { m_protoBufData.MagicHatTileInfos = value; }
    }
    /// <summary>
    /// Holds one byte per cell, in row-major order over Row * Column cells, like the other preset
    /// arrays.
    /// </summary>
    public byte[] TileKindPreset
    {
        get { return m_protoBufData.TileKindPreset; }
        set { m_protoBufData.TileKindPreset = value; }
    }
    public byte[] TileColorPreset
    {
        get { return m_protoBufData.TileColorPreset; }
        set { m_protoBufData.TileColorPreset = value; }
    }
    public byte[] TileCountPreset
    {
        get { return m_protoBufData.TileCountPreset; }
        set { m_protoBufData.TileCountPreset = value; }
    }
    public byte[] TileWrapperPreset
    {
        get { return m_protoBufData.TileWrapperPreset; }
        set { m_protoBufData.TileWrapperPreset = value; }
    }
    public byte[] TileWrapperCountPreset
    {
        get { return m_protoBufData.TileWrapperCountPreset; }
        set { m_protoBufData.TileWrapperCountPreset = value; }
    }
    public byte[] TileUnderlayPreset
    {
        get { return m_protoBufData.TileUnderlayPreset; }
        set { m_protoBufData.TileUnderlayPreset = value; }
    }
    public byte[] TileUnderlayCountPreset
    {
        get { return m_protoBufData.TileUnderlayCountPreset; }
        set { m_protoBufData.TileUnderlayCountPreset = value; }
    }
    public List<ProtoBufClientData.Portal> PortalList
    {
        get { return m_protoBufData.PortalList; }
        set { m_protoBufData.PortalList = value; }
    }
    public List<ProtoBufClientData.MultiTile> MultiTiles
    {
        get { return m_protoBufData.MultiTiles; }
        set { m_protoBufData.MultiTiles = value; }
    }
    public List<ProtoBufClientData.UnderlayObjectData> UnderlayObjectDatas
    {
        get { return m_protoBufData.UnderlayObjects; }
        set { m_protoBufData.UnderlayObjects = value; }
    }
    public ProtoBufClientData.StageSpec ProtoBufData
    {
        get { return m_protoBufData; }
    }
    /// <summary>
    /// Rebuilds every cache from scratch, so it can run again after the spawn data changes.
    /// Example: entries (normal, 10), (normal, 30), (bomb, 5) give a total of 45 and per-kind sums
    /// of normal 40 and bomb 5.
    /// </summary>
    public void Initialize()
    {
        m_sumOfMagicHatProbability = 0;
        m_sumOfProbability = 0;

        m_sumOfProbabilityByKind = new Dictionary<TileKind, int>();
        m_spawnableTileInfoByKind = new Dictionary<TileKind, List<ProtoBufClientData.TileInfo>>();

        // 생성 확률 미리 계산
        using (var enumerator = SpawnableTileInfos.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ProtoBufClientData.TileInfo tileInfo = enumerator.Current;
                m_sumOfProbability += tileInfo.probability;

                // Every kind seen gets a sum entry and a list, so lookups for a kind present in
                // SpawnableTileInfos never miss.
                if (m_sumOfProbabilityByKind.ContainsKey((TileKind)tileInfo.kind) == false)
                    m_sumOfProbabilityByKind.Add((TileKind)tileInfo.kind, 0);
                if (m_spawnableTileInfoByKind.ContainsKey((TileKind)tileInfo.kind) == false)
                    m_spawnableTileInfoByKind.Add((TileKind)tileInfo.kind, null);

                m_sumOfProbabilityByKind[(TileKind)tileInfo.kind] += tileInfo.probability;
                if (m_spawnableTileInfoByKind[(TileKind)tileInfo.kind] == null)
                    m_spawnableTileInfoByKind[(TileKind)tileInfo.kind] = new List<ProtoBufClientData.TileInfo>();
                m_spawnableTileInfoByKind[(TileKind)tileInfo.kind].Add(tileInfo);
            }
        }

        // A null magic-hat list leaves the sum at 0.
        if (MagicHatTileInfos != null)
        using(var enumerator = MagicHatTileInfos.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ProtoBufClientData.TileInfo tileInfo = enumerator.Current;
                    m_sumOfMagicHatProbability += tileInfo.probability;
                }
            }

        // Per-column sums include only indices below the list count. Example: column 0 maps to [0,
        // 2, 7] over three entries weighted 10, 5 and 20, so index 7 is skipped and the sum is 30.
        if(SpawnableTileInfoIndexByColumn != null)
        {
            // Created only when the column map exists. Columns with a null index list still get a
            // sum of 0.
            m_sumOfSpawnProbabilityByColumn = new Dictionary<int, int>();
            var enumerator = SpawnableTileInfoIndexByColumn.GetEnumerator();
            while(enumerator.MoveNext())
            {
                var curPair = enumerator.Current;
                int sum = 0;
                if (curPair.Value != null)
                {
                    var spawnIndexEnumerator = curPair.Value.GetEnumerator();
                    while (spawnIndexEnumerator.MoveNext())
                    {
                        var spawnIndex = spawnIndexEnumerator.Current;
                        if (SpawnableTileInfos.Count > spawnIndex)
                        {
                            sum += SpawnableTileInfos[spawnIndex].probability;
                        }
                    }
                }

                m_sumOfSpawnProbabilityByColumn.Add(curPair.Key, sum);
            }
        }
    }

    /// <summary>
    /// Presets result to a random color so that even a false return gives the caller a usable
    /// color. It returns false when the kind has no cached entries.
    /// </summary>
    public bool GetRandomColorBasedOnSpawnableInfo(TileKind kind, out TileColorInfo result)
    {
        result = Tile.GetRandomColor();

        if (m_sumOfProbabilityByKind == null)
            return false;

        int sumOfKindProbability;
        if (m_sumOfProbabilityByKind.TryGetValue(kind, out sumOfKindProbability) == false)
            return false;

        List<ProtoBufClientData.TileInfo> spawnableTileInfo;
        if (m_spawnableTileInfoByKind.TryGetValue(kind, out spawnableTileInfo) == false)
            return false;

        if (spawnableTileInfo.Count == 0)
            return false;

        // When every weight for the kind is 0, it picks an entry uniformly and resolves a
        // random-color entry to a concrete color.
        if (sumOfKindProbability == 0)
        {
            result = (TileColorInfo)spawnableTileInfo[UnityEngine.Random.Range(0, spawnableTileInfo.Count)].color;
            if (result == TileColorInfo.random)
                result = Tile.GetRandomColor();
            return true;
        }

        // Integer Random.Range excludes the maximum. Example: weights 10 and 30 give values 0..39,
        // where 0..9 pick the first entry and 10..39 the second.
        int randomValue = UnityEngine.Random.Range(0, sumOfKindProbability);
        using (var enumerator = spawnableTileInfo.GetEnumerator())
        {
            int accumulatedValue = 0;
            while (enumerator.MoveNext())
            {
                accumulatedValue += enumerator.Current.probability;

                if (randomValue < accumulatedValue)
                {
                    // A random-color hit keeps the preset random color. It returns false for
                    // normal tiles and true for other kinds.
                    if (enumerator.Current.color == (int)TileColorInfo.random)
                    {
                        if (enumerator.Current.kind == (int)TileKind.normal)
                            return false;
                        else
                            return true;
                    }
                    result = (TileColorInfo)enumerator.Current.color;
                    return true;
                }
            }
        }

        // Falls back to false with the preset random color when the accumulation loop ends without
        // a hit.
        return false;
    }

    /// <summary>
    /// Creates the clear-condition object on first use, then stores count under a key combined from
    /// kind and color.
    /// </summary>
    public void AddClearCondition(TileKind tileKind, TileColorInfo colorInfo, int count)
    {
        if (ClearCondition == null)
            ClearCondition = new ProtoBufClientData.ClearCondition();
        ClearCondition.m_clearConditionDictionary.Add(ProtoBufClientData.ClearCondition.GetKey((int)tileKind, (int)colorInfo), count);
    }

    /// <summary>
    /// Out-of-range cells return a none tile. Example: with Column 9, cell (2, 3) reads preset
    /// index 21.
    /// </summary>
    public ProtoBufClientData.TileInfo GetTileInfo(int row, int column)
    {
        if (row < 0 || row >= Row || column < 0 || column >= Column)
        {
            return new ProtoBufClientData.TileInfo((int)TileKind.none, (int)TileColorInfo.none, 0, 0);
        }

        // A failExp cell is replaced by a random spawnable tile. Column -1 selects the stage-wide
        // table unless the column map has a key of -1.
        if (TileKindPreset[row * Column + column] == (byte)TileKind.failExp)
        {
            bool cantSpawn;
            return GetRandomSpawnableTileType(-1, out cantSpawn);
        }
        else
        {
            ProtoBufClientData.TileInfo tileInfo = new ProtoBufClientData.TileInfo((int)TileKindPreset[row * Column + column], (int)TileColorPreset[row * Column + column], TileCountPreset[row * Column + column]);
            return tileInfo;
        }
    }
    /// <summary>
    /// Unlike GetTileInfo, it returns the stored preset unchanged, including failExp cells.
    /// </summary>
    public ProtoBufClientData.TileInfo GetTileInfoForEditor(int row, int column)
    {
        if (row < 0 || row >= Row || column < 0 || column >= Column)
        {
            // 실패타일을 반환해주어 이곳에서 문제를 알아차릴수 있도록 한다.
            return new ProtoBufClientData.TileInfo((int)TileKind.none, (int)TileColorInfo.none, 0, 0);
        }

        ProtoBufClientData.TileInfo tileInfo = new ProtoBufClientData.TileInfo((int)TileKindPreset[row * Column + column], (int)TileColorPreset[row * Column + column], TileCountPreset[row * Column + column]);
        return tileInfo;
    }

    /// <summary>
    /// Draws a weighted random tile from the column's index list when the column has one, and
    /// otherwise from the stage-wide list. A zero weight sum falls back to a uniform pick.
    /// </summary>
    public ProtoBufClientData.TileInfo GetRandomSpawnableTileType(int column, out bool cantSpawn)
    {
        cantSpawn = false;

        if (SpawnableTileInfoIndexByColumn == null || SpawnableTileInfoIndexByColumn.ContainsKey(column) == false)
        {
            // Returns a none tile when nothing is spawnable and the column has no list of its own.
            // cantSpawn stays false in this case.
            if (SpawnableTileInfos.Count == 0)
                return new ProtoBufClientData.TileInfo((int)TileKind.none, (int)TileColorInfo.none, 0, 0);

            // 합이 0이면 그냥 균등 확률로
            if (m_sumOfProbability == 0)
                return SpawnableTileInfos[UnityEngine.Random.Range(0, SpawnableTileInfos.Count)];

            int randomValue = UnityEngine.Random.Range(0, m_sumOfProbability);
            using (var enumerator = SpawnableTileInfos.GetEnumerator())
            {
                int accumulatedValue = 0;
                while (enumerator.MoveNext())
                {
                    accumulatedValue += enumerator.Current.probability;

                    if (randomValue < accumulatedValue)
                        return enumerator.Current;
                }
            }

            // 추측하기로는 여기 올 일이 없는데...
            return SpawnableTileInfos[UnityEngine.Random.Range(0, SpawnableTileInfos.Count)];
        }
        else
        {
            // The sum lookup has the same keys as this map as long as
            // SpawnableTileInfoIndexByColumn is not changed after Initialize. Otherwise the
            // indexer can throw.
            var indexList = SpawnableTileInfoIndexByColumn[column];
            var curSum = m_sumOfSpawnProbabilityByColumn[column];
            if (indexList == null)
            {
                cantSpawn = true;
                return new ProtoBufClientData.TileInfo((int)TileKind.none, (int)TileColorInfo.none, 0, 0);
            }
            else
            {
                // A one-entry column sets cantSpawn but still returns that single entry through
                // the sampling below.
                if (indexList.Count == 1)
                {
                    cantSpawn = true;
                }

                if (indexList.Count == 0)
                {
                    cantSpawn = true;
                    return new ProtoBufClientData.TileInfo((int)TileKind.none, (int)TileColorInfo.none, 0, 0);
                }

                if (m_sumOfSpawnProbabilityByColumn[column] == 0)
                    return SpawnableTileInfos[indexList[UnityEngine.Random.Range(0, indexList.Count)]];

                // Weighted pick over only this column's entries. Example: indices [0, 2] with
                // weights 10 and 20 map values 0..9 to entry 0 and 10..29 to entry 2.
                int randomValue = UnityEngine.Random.Range(0, curSum);
                var enumerator = indexList.GetEnumerator();
                int accumulatedValue = 0;
                while (enumerator.MoveNext())
                {
                    int realIndex = enumerator.Current;
                    accumulatedValue += SpawnableTileInfos[realIndex].probability;

                    if (randomValue < accumulatedValue)
                        return SpawnableTileInfos[realIndex];
                }

                // 추측하기로는 여기 올 일이 없는데...
                return SpawnableTileInfos[UnityEngine.Random.Range(0, SpawnableTileInfos.Count)];
            }
        }
    }

    /// <summary>
    /// Returns none with count 0 when there is no wrapper preset or the cell is out of range. The
    /// count stays 0 when the count preset is missing.
    /// </summary>
    public TileKind GetTileWrapper(int row, int column, out byte count)
    {
        count = 0;

        // 예외처리
        if (TileWrapperPreset == null)
        {
            return TileKind.none;
        }
        if (row < 0 || row >= Row || column < 0 || column >= Column)
        {
            return TileKind.none;
        }

        if (TileWrapperCountPreset != null)
        {
            count = TileWrapperCountPreset[row * Column + column];
        }

        return (TileKind)TileWrapperPreset[row * Column + column];
    }

    /// <summary>
    /// Follows the same rules as GetTileWrapper, using the underlay preset and underlay count
    /// arrays.
    /// </summary>
    public TileKind GetTileUnderlay(int row, int column, out byte count)
    {
        count = 0;

        // 예외처리
        if (TileUnderlayPreset == null)
        {
            return TileKind.none;
        }
        if (row < 0 || row >= Row || column < 0 || column >= Column)
        {
            return TileKind.none;
        }

        if (TileUnderlayCountPreset != null)
        {
            count = TileUnderlayCountPreset[row * Column + column];
        }

        return (TileKind)TileUnderlayPreset[row * Column + column];
    }


    public bool HasPortal()
    {
        // 리스트가 없거나 크기가 0 일 경우 포탈이 없다고 반환.
        if (PortalList == null || PortalList.Count == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uses the default table when the stage has no magic-hat entries. With a weight sum of 0,
    /// Random.Range(0, 0) gives 0, no entry satisfies 0 &lt; 0, and the default table is used as
    /// well.
    /// </summary>
    public ProtoBufClientData.TileInfo GetRandomTileInfoCreatedByMagicHat()
    {
        if (MagicHatTileInfos == null || MagicHatTileInfos.Count == 0)
            return LogicDataManager.Instance.MagicHatDefaultSpawnTableStorage.GetRandomTileInfoCreatedByMagicHatDefault();

        int randomValue = UnityEngine.Random.Range(0, m_sumOfMagicHatProbability);

        using (var enumerator = MagicHatTileInfos.GetEnumerator())
        {
            int accumulatedValue = 0;
            while (enumerator.MoveNext())
            {
                ProtoBufClientData.TileInfo curTileInfo = enumerator.Current;
                accumulatedValue += curTileInfo.probability;

                if (randomValue < accumulatedValue)
                {
                    // 랜덤타일일 경우 컬러 랜덤으로 바꾸어준다.
                    if (curTileInfo.color == (int)TileColorInfo.random)
                    {
                        TileColorInfo color;
                        // Resolves the random color through GameManager's spawn-based color pick
                        // before the tile is returned.
                        GameManager.Instance.GetRandomColorBasedOnSpawnableInfo(out color);
                        // curTileInfo is a copy (TileInfo is a struct): the entry in MagicHatTileInfos
                        // stays random for later picks.
                        curTileInfo.color = (int)color;
                    }

                    return curTileInfo;
                }
            }
        }

        // 추측하기로는 여기 올 일이 없는데...
        //스테이지에설정되어있지않는 스폰타일이 나오면 해당 테이블에서 불러온다.
        return LogicDataManager.Instance.MagicHatDefaultSpawnTableStorage.GetRandomTileInfoCreatedByMagicHatDefault();
    }


}
#endregion

/// <summary>
/// Tile view whose visual state comes from an animator integer instead of sprites, so SetSpriteFor
/// does nothing.
/// </summary>
public class CountbaseAnimateTileView : TileView
{
    public override void Reset()
    {
        // Returns to the first animator state and clears the count, so a reused view starts from a
        // blank state.
        m_animator.Play(AnimatorHash.FirstState);
        SetCount(0);
    }

    public override void SetCount(int count)
    {
        m_animator.SetInteger(AnimatorHash.Count, count);
    }

    public override void SetSpriteFor(Tile tile) { } 
}
