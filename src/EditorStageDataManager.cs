using UnityEngine;
using System.IO;
using System.Collections.Generic;
using BPProtocol;
using PelbeLor.Library;

/// <summary>
/// The stage lists the editor works on: normal, bonus and event stages, read from the stage data
/// files in the local bundle folder the game loads (stagedata: StageData.bytes, a StageSpecInfo
/// like StageManager reads; BonusStageData.bytes, a list of specs like BonusStageManager reads;
/// EventStageData.bytes in the same form, when there is one) and written back there by SaveData.
/// A stage's number is its 1-based position in its list.
/// </summary>
public class EditorStageDataManager : TMonoSingleton<EditorStageDataManager>
{
    #region Field & Property
    // AssetBundleDownLoader.SetURL reads the bundles from the platform's folder, here Android's.
    private const string m_kStageDataFolder = "BundleFiles/Android/stagedata/";
    private const string m_kStageDataFileName = "StageData.bytes";
    private const string m_kBonusStageDataFileName = "BonusStageData.bytes";
    private const string m_kEventStageDataFileName = "EventStageData.bytes";

    // A new stage: the defaults ChangeStage shows for a missing spec, on a full board of random
    // tiles at the tile size of the shipped stages.
    private const int m_kDefaultMoveLimit = 20;
    private const int m_kDefaultTileSize = 81;
    private static readonly int[] m_kDefaultStarScores = { 1000, 2000, 4000, 6000 };

    private string m_dataPath;
    private int m_version;

    private List<StageSpec> m_stageSpecList;
    private List<StageSpec> m_bonusStageSpecList;
    private List<StageSpec> m_eventStageSpecList;

    // The stage CopyStageData took, for PasteStage.
    private ProtoBufClientData.StageSpec m_copiedStageSpec;

    private bool m_isDataLoaded;
    public bool IsDataLoaded { get { return m_isDataLoaded; } }

    public List<StageSpec> StageSpecList { get { return m_stageSpecList; } }
    public List<StageSpec> BonusStageSpecList { get { return m_bonusStageSpecList; } }
    public List<StageSpec> EventStageSpecList { get { return m_eventStageSpecList; } }

    /// <summary>
    /// The list of the stage type open in the editor.
    /// </summary>
    public List<StageSpec> CurrentStageSpecList
    {
        get { return getStageSpecList(TMonoSingleton<StageEditorManager>.Instance.CurrentStageType); }
    }

    public int TotalStages { get { return m_stageSpecList.Count; } }
    #endregion

    public override void Initialize()
    {
        m_dataPath = Application.dataPath.Replace("Assets", string.Empty) + m_kStageDataFolder;

        LoadData();
    }

    /// <summary>
    /// Left empty: the stage data stays for the test play scene and the way back.
    /// </summary>
    public override void Destroy()
    {
    }

    #region Public Method
    public void LoadData()
    {
        m_isDataLoaded = false;

        ProtoBufClientData.StageSpecInfo stageSpecInfo;
        using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(m_dataPath + m_kStageDataFileName)))
        {
            stageSpecInfo = (ProtoBufClientData.StageSpecInfo)new ProtoBufClientData_Compiler().Deserialize(ms, null, typeof(ProtoBufClientData.StageSpecInfo));
        }

        m_version = stageSpecInfo.version;
        m_stageSpecList = toStageSpecList(stageSpecInfo.Specs);
        m_bonusStageSpecList = toStageSpecList(loadSpecList(m_kBonusStageDataFileName));
        m_eventStageSpecList = toStageSpecList(loadSpecList(m_kEventStageDataFileName));

        m_isDataLoaded = true;
    }

    /// <summary>
    /// Null when the list of that type has no stage of that number.
    /// </summary>
    public StageSpec GetStageSpec(int num, PlayType pType)
    {
        List<StageSpec> specList = getStageSpecList(pType);

        if (specList == null)
        {
            return null;
        }

        return specList.Find(x => x.Number == num);
    }

    /// <summary>
    /// Writes all three lists to the stage data files, in the forms the game reads.
    /// </summary>
    public void SaveData()
    {
        ProtoBufClientData.StageSpecInfo stageSpecInfo = new ProtoBufClientData.StageSpecInfo();
        stageSpecInfo.version = m_version;
        stageSpecInfo.Specs = m_stageSpecList.ConvertAll(x => x.ProtoBufData);

        writeFile(m_kStageDataFileName, stageSpecInfo);
        writeFile(m_kBonusStageDataFileName, m_bonusStageSpecList.ConvertAll(x => x.ProtoBufData));
        writeFile(m_kEventStageDataFileName, m_eventStageSpecList.ConvertAll(x => x.ProtoBufData));
    }

    /// <summary>
    /// Puts a new stage after stageNum in the current type's list; the stages after it move one
    /// number up.
    /// </summary>
    public void InsertStage(int stageNum)
    {
        List<StageSpec> specList = CurrentStageSpecList;

        StageSpec newSpec = new StageSpec(newStageSpecData(stageNum + 1));
        newSpec.Initialize();

        specList.Insert(Mathf.Min(stageNum, specList.Count), newSpec);
        renumber(specList);
    }

    /// <summary>
    /// Takes the stage out of the current type's list; the stages after it move one number down.
    /// </summary>
    public void RemoveStage(int stageNum)
    {
        List<StageSpec> specList = CurrentStageSpecList;

        specList.RemoveAll(x => x.Number == stageNum);
        renumber(specList);
    }

    public void CopyStageData(int stageNum)
    {
        StageSpec spec = GetStageSpec(stageNum, TMonoSingleton<StageEditorManager>.Instance.CurrentStageType);

        m_copiedStageSpec = cloneStageSpecData(spec.ProtoBufData);
    }

    /// <summary>
    /// Replaces the stage with a copy of the copied one, under this stage's number.
    /// </summary>
    public void PasteStage(int stageNum)
    {
        List<StageSpec> specList = CurrentStageSpecList;
        int index = specList.FindIndex(x => x.Number == stageNum);

        ProtoBufClientData.StageSpec data = cloneStageSpecData(m_copiedStageSpec);
        data.Number = stageNum;

        StageSpec newSpec = new StageSpec(data);
        newSpec.Initialize();

        specList[index] = newSpec;
    }
    #endregion

    #region Private Method
    private List<StageSpec> getStageSpecList(PlayType pType)
    {
        switch (pType)
        {
            case PlayType.StageTypeNormal:
                return m_stageSpecList;
            case PlayType.StageTypeBonus:
                return m_bonusStageSpecList;
            case PlayType.Event:
                return m_eventStageSpecList;
        }

        return null;
    }

    /// <summary>
    /// A list file of specs; a type without a file has no stages yet.
    /// </summary>
    private List<ProtoBufClientData.StageSpec> loadSpecList(string fileName)
    {
        string path = m_dataPath + fileName;

        if (!File.Exists(path))
        {
            return new List<ProtoBufClientData.StageSpec>();
        }

        using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
        {
            List<ProtoBufClientData.StageSpec> specList = (List<ProtoBufClientData.StageSpec>)new ProtoBufClientData_Compiler().Deserialize(ms, null, typeof(List<ProtoBufClientData.StageSpec>));
            return specList ?? new List<ProtoBufClientData.StageSpec>();
        }
    }

    private List<StageSpec> toStageSpecList(IEnumerable<ProtoBufClientData.StageSpec> dataList)
    {
        List<StageSpec> specList = new List<StageSpec>();

        foreach (ProtoBufClientData.StageSpec data in dataList)
        {
            StageSpec spec = new StageSpec(data);
            spec.Initialize();
            specList.Add(spec);
        }

        specList.Sort((x, y) => x.Number.CompareTo(y.Number));

        return specList;
    }

    private void writeFile(string fileName, object data)
    {
        using (FileStream fs = new FileStream(m_dataPath + fileName, FileMode.Create))
        {
            new ProtoBufClientData_Compiler().Serialize(fs, data);
        }
    }

    private void renumber(List<StageSpec> specList)
    {
        for (int i = 0; i < specList.Count; i++)
        {
            specList[i].Number = i + 1;
        }
    }

    private ProtoBufClientData.StageSpec cloneStageSpecData(ProtoBufClientData.StageSpec data)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            ProtoBufClientData_Compiler compiler = new ProtoBufClientData_Compiler();
            compiler.Serialize(ms, data);
            ms.Position = 0;

            return (ProtoBufClientData.StageSpec)compiler.Deserialize(ms, null, typeof(ProtoBufClientData.StageSpec));
        }
    }

    private ProtoBufClientData.StageSpec newStageSpecData(int number)
    {
        int size = StageEditorManager.kMaxRowCol * StageEditorManager.kMaxRowCol;

        ProtoBufClientData.StageSpec data = new ProtoBufClientData.StageSpec();
        data.Number = number;
        data.Row = StageEditorManager.kMaxRowCol;
        data.Column = StageEditorManager.kMaxRowCol;
        data.MoveLimit = m_kDefaultMoveLimit;
        data.TileWidth = m_kDefaultTileSize;
        data.TileHeight = m_kDefaultTileSize;
        data.Star1Score = m_kDefaultStarScores[0];
        data.Star2Score = m_kDefaultStarScores[1];
        data.Star3Score = m_kDefaultStarScores[2];
        data.StarMaxScore = m_kDefaultStarScores[3];

        data.TileKindPreset = new byte[size];
        for (int i = 0; i < size; i++)
        {
            data.TileKindPreset[i] = (byte)TileKind.failExp;
        }

        data.TileColorPreset = new byte[size];
        data.TileCountPreset = new byte[size];
        data.TileWrapperPreset = new byte[size];
        data.TileWrapperCountPreset = new byte[size];
        data.TileUnderlayPreset = new byte[size];
        data.TileUnderlayCountPreset = new byte[size];

        return data;
    }
    #endregion
}
