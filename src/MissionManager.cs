/*
 * Keeps the player's mission entries and the per-stage counters that go into play logs. Entries
 * are built from mission definitions in LogicDataManager and stored twice: all of them in a
 * dictionary by ID, and all but the all-clear mission in a list for display. Counters for broken
 * blocks, power-block creation and the best single-move destruction build up during play.
 * ReportProgressToServer reads them, and ResetProgres zeroes them while leaving the mission
 * entries in place.
 */
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;
using BPProtocol;
using UnityEngine;
using LogicDataManager_ = PelbeLor.Library.TMonoSingleton<LogicDataManager>;

public class MissionManager : PelbeLor.Library.TMonoSingleton<MissionManager>
{
    private const int AllClearMissionID = 1; //전체클리어(하드코딩종속) 

    private int m_currentBrokenBlockCount = 0; //BrokenBlocks 
    private int m_blockDestroyCountInOneMove = 0; //BrokenBlocksOneTouch 

    private Dictionary<TileKind, int> m_itemCreationCount = new Dictionary<TileKind, int>(); //CreatedPowerBlocks 
    private List<UIMissionItemData> m_uiMissionItemDataList = new List<UIMissionItemData>();
    private Dictionary<int, UIMissionItemData> m_uiMissionItemDataDict = new Dictionary<int, UIMissionItemData>();

    public List<UIMissionItemData> MissionItemDataList
    {
        get { return m_uiMissionItemDataList; }
    }

    public Dictionary<int, UIMissionItemData> MissionItemDataDict
    {
        get { return m_uiMissionItemDataDict; }
    }

    /// <summary>
    /// Throws KeyNotFoundException unless mission 1 has been created through CreateMission.
    /// </summary>
    public UIMissionItemData AllClearMission
    {
        get { return m_uiMissionItemDataDict[AllClearMissionID]; }
    }

    public override void Destroy()
    {
    }

    public override void Initialize()
    {
    }

    public void ResetAll()
    {
        ResetProgres();
        m_uiMissionItemDataList.Clear();
        m_uiMissionItemDataDict.Clear();
    }

    /// <summary>
    /// IDs with no definition are ignored. A second call for an existing ID keeps the first entry
    /// and only updates its progress, so the list never gets duplicates.
    /// </summary>
    public void CreateMission(int id, int progressCount, bool isCleared)
    {
        MissionData missionData;
        if (LogicDataManager_.Instance.MissionDataStorage.MissionDataDict.TryGetValue(id, out missionData) == true)
        {
            UIMissionItemData missionItemData;
            if (m_uiMissionItemDataDict.TryGetValue(id, out missionItemData) == false)
            {
                missionItemData = new UIMissionItemData();
                missionItemData.Initialize(missionData);
                m_uiMissionItemDataDict.Add(missionData.ID, missionItemData);
                if (id != AllClearMissionID)
                {
                    m_uiMissionItemDataList.Add(missionItemData);
                }
            }

            m_uiMissionItemDataDict[id].UpdateProgress(progressCount, isCleared);
        }
    }

    public void UpdateProgress(int id, int progressValue, bool isCleared)
    {
        // A notice is shown only when the entry exists and its UpdateProgress returns true. If the
        // icon is missing from the sprite dictionary, the sprite is passed as null.
        if (m_uiMissionItemDataDict.TryGetValue(id, out var data) == true
            && data.UpdateProgress(progressValue, isCleared) == true)
        {
            Sprite sprite;
            SpriteManager.Instance.MissionSpriteDict.TryGetValue(data.MissionData.icon, out sprite);

            var description = data.GetDescriptionString();
            NoticeManager.Instance.CreateNotice(NoticeType.Mission, id, sprite,
                LogicDataManager.Instance.StringBagStorage.GetString("common.notice.missioncomplete"), description);
        }
    }

    public void ClearMission(int id)
    {
        if (m_uiMissionItemDataDict.TryGetValue(id, out var data))
        {
            data.IsAlreadyCleared = true;
        }
    }

    public void ResetProgres()
    {
        m_currentBrokenBlockCount = 0;
        m_itemCreationCount.Clear();
        m_blockDestroyCountInOneMove = 0;
    }

    public void AddBrokenBlock(int count) //Missions_DB에 있는 tile indexList에 있는 타일 파괴 시 횟수 증가(특정 타입 타일 파괴 미션에서 사용)
    {
        m_currentBrokenBlockCount += count;
    }

    public void AddSpecialBlockCreationCount(TileKind kind, int count) //특정 타입 파워블럭이 만들어질 때 마다 횟수 증가 (파워블럭 사용 미션에서 사용)
    {

        // The entry is created at zero first so the addition below works for a kind seen for the
        // first time.
        var currentValue = 0;
        if (m_itemCreationCount.TryGetValue(kind, out currentValue) == false)
        {
            m_itemCreationCount.Add(kind, 0);
        }

        m_itemCreationCount[kind] += count;
    }

    public void AddUseItemCount(IngameItemType itemType)
    {
        var currentValue = 0;
    }

    public void AddUseSkillCount()
    {
    }

    public void StageClearInMove(int count)
    {
    }

    public void RecordBlockDestroyCountInOneMove(int count)
    {
        //한 번의 이동에 가장 블록을 많이 파괴한 횟수 (한 번의 pump에 파괴한 타일개수
        if (m_blockDestroyCountInOneMove < count)
        {
            m_blockDestroyCountInOneMove = count;
        }
    }

    /// <summary>
    /// Only builds and returns the PlayLogInfo; no counter is changed.
    /// </summary>
    public PlayLogInfo ReportProgressToServer(int clearLevelTouchNumber, int remainMove, int skillUseCount)
    {
        var missionProgress = new PlayLogInfo();
        missionProgress.BrokenBlocks = m_currentBrokenBlockCount;
        // Reported as 1 only when no moves remain at clear time, otherwise 0.
        missionProgress.ClearLevelLastTouch = remainMove == 0 ? 1 : 0;
        missionProgress.ClearLevelTouchNumber = clearLevelTouchNumber;
        missionProgress.CreatedPowerBlocks = 0;
        // Sums over all kinds: 2 horizontal and 3 bomb creations give 5.
        foreach (var kvp in m_itemCreationCount)
        {
            missionProgress.CreatedPowerBlocks += kvp.Value;
        }
        missionProgress.BrokenBlocksOneTouch = m_blockDestroyCountInOneMove;
        missionProgress.UseSkills = skillUseCount;
        return missionProgress;
    }
}
