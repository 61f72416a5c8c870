/*
 * Per-mission model for the mission list. It pairs a MissionData from Initialize with progress and
 * a claimed flag from UpdateProgress. Initialize must run first, since MaxMissionProgress,
 * MissionData and GetDescriptionString all read the stored MissionData.
 */
using ElneFen;
using ElneFen.Logic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;

public class UIMissionItemData
{
    private MissionData m_missionData;
    private int m_missionProgress;

    public bool IsAlreadyCleared;

    public int CurrentMissionProgress { get { return m_missionProgress; } }
    public int MaxMissionProgress { get { return m_missionData.goalCount; } }
    public MissionData MissionData { get { return m_missionData; } }

    public void Initialize(MissionData missionData)
    {
        m_missionData = missionData;
    }

    /// <summary>
    /// Returns true only when progress has reached goalCount and the reward is not yet claimed. For
    /// example, with a goal of 10, progress 10 returns true, 12 returns true, 9 returns false, and
    /// 10 after claiming returns false.
    /// </summary>
    public bool UpdateProgress(int newProgress, bool isCleared)
    {
        m_missionProgress = newProgress;
        IsAlreadyCleared = isCleared;

        if (m_missionProgress >= MaxMissionProgress && !isCleared)
            return true;

        return false;
    }

    public string GetDescriptionString()
    {
        // The string bag text for desc is formatted with displayValue as its single argument.
        return string.Format(LogicDataManager.Instance.StringBagStorage.GetString(this.m_missionData.desc), this.m_missionData.displayValue);
    }
}
