/*
 * Holds an achievement's table data with the player's current progress and clear flag, and reports
 * whether a reward can be claimed. Initialize must run first, since MaxProgress and the
 * description read the stored AchievementData.
 */
using UnityEngine;

using ElneFen.Logic;

using PelbeLor.Library;

public class UIAchievementItemData {

    private int         m_achievementProgress = 0;
    public  bool        IsAlreadyCleared = false;
    private AchievementData m_achievementData = null;

    public int CurrentProgress
    {
        get
        {
            return m_achievementProgress;
        }
    }

    public int MaxProgress
    {
        get
        {
            return m_achievementData.goalCount;
        }
    }

    public AchievementData AchievementData
    {
        get
        {
            return m_achievementData;
        }
    }

    public void Initialize(AchievementData achievementData)
    {
        m_achievementData = achievementData;
    }

    /// <summary>
    /// Returns true only when the goal is reached and the reward is not yet claimed. For example,
    /// progress 10 against a goal of 10 gives true if not cleared and false if cleared.
    /// </summary>
    public bool UpdateProgress(int newProgress, bool isCleared)
    {
        m_achievementProgress = newProgress;
        IsAlreadyCleared = isCleared;

        if (m_achievementProgress >= MaxProgress && !isCleared)
        {
            return true;
        }
        return false;
    }

    public string GetDescriptionString()
    {
        // Uses the localized string for the desc key as a format pattern, with displayValue
        // filling {0}.
        return string.Format(LogicDataManager.Instance.StringBagStorage.GetString(m_achievementData.desc), m_achievementData.displayValue);
    }
}
