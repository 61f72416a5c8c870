using BPProtocol;
using UnityEngine;

/// <summary>
/// Sends the game's events to Google Analytics: category, action, label and value (the stage
/// number), the other numbers as custom metrics 1, 2, ... in the order each method lists them.
/// </summary>
public static class GoogleAnalyticsBP
{
    // Star level에 따른 데이터 집계
    // default Star level은 없음(None)으로 표시되며, 별이 추가 되면 Bronze, Silver, Gold 순으로 변동됨

    private static readonly string none = "None";
    private static readonly string bronze = "Bronze";
    private static readonly string silver = "Silver";
    private static readonly string gold = "Gold";

    /// <summary>
    /// The tracker lives across scenes; it is made on the first event.
    /// </summary>
    private static GoogleAnalyticsV4 tracker
    {
        get
        {
            if (GoogleAnalyticsV4.instance == null)
            {
                new GameObject("GoogleAnalyticsV4").AddComponent<GoogleAnalyticsV4>();
            }
            return GoogleAnalyticsV4.instance;
        }
    }

    private static string getStarLabel(int starRate)
    {
        if (starRate <= 0)
        {
            return none;
        }
        if (starRate == 1)
        {
            return bronze;
        }
        if (starRate == 2)
        {
            return silver;
        }
        return gold;
    }

    private static void logEvent(string category, string action, string label, int stageNum, string comment, params long[] metrics)
    {
        EventHitBuilder builder = new EventHitBuilder()
            .SetEventCategory(category)
            .SetEventAction(action)
            .SetEventLabel(label)
            .SetEventValue(stageNum);
        if (!string.IsNullOrEmpty(comment))
        {
            builder.SetCustomDimension(1, comment);
        }
        for (int i = 0; i < metrics.Length; i++)
        {
            builder.SetCustomMetric(i + 1, metrics[i].ToString());
        }
        tracker.LogEvent(builder);
    }

    /// <summary>
    /// Category: play type, action "clear", label: star label. Metrics: remainMoves, score,
    /// continueCount, playTime.
    /// </summary>
    public static void LogStageClear(int stageNum, int remainMoves, int score, int starRate, int continueCount, int playTime, BPProtocol.PlayType stageType)
    {
        logEvent(stageType.ToString(), "clear", getStarLabel(starRate), stageNum, null, remainMoves, score, continueCount, playTime);
    }

    /// <summary>
    /// Category: play type, action: logType, label: star label, custom dimension 1: the comment.
    /// Metrics: remainMoves, score, continueCount, playTime, the four remaining clear conditions,
    /// the three boosts (1 used, 0 not), then the five item use counts.
    /// </summary>
    public static void LogStageProgress(PlayType stageType, bool useMissileBoost, bool useBombBoost, bool useCubeBoost,
        int oneClearItemUseCount, int colorClearItemUseCount, int changeColorItemUseCount, int shuffleItemUseCount, int createItemUseCount,
        int stageNum, string logType, int remainMoves, int score, int starRate, int continueCount, int playTime,
        int remainCondition1, int remainCondition2, int remainCondition3, int remainCondition4, string comment)
    {
        logEvent(stageType.ToString(), logType, getStarLabel(starRate), stageNum, comment,
            remainMoves, score, continueCount, playTime,
            remainCondition1, remainCondition2, remainCondition3, remainCondition4,
            useMissileBoost ? 1 : 0, useBombBoost ? 1 : 0, useCubeBoost ? 1 : 0,
            oneClearItemUseCount, colorClearItemUseCount, changeColorItemUseCount, shuffleItemUseCount, createItemUseCount);
    }

    /// <summary>
    /// Category: play type, action "fail", label: star label. Metrics: remainMoves, score,
    /// continueCount, playTime, then the four remaining clear conditions (any unused one is still
    /// required).
    /// </summary>
    public static void LogStageFail(int stageNum, 
                                    int remainMoves, 
                                    int score, 
                                    int starRate, 
                                    int continueCount,
                                    int remainClearCondition1,
                                    int remainClearCondition2,
                                    int remainClearCondition3,
                                    int remainClearCondition4,
                                    int playTime,
                                    BPProtocol.PlayType stageType)
    {
        logEvent(stageType.ToString(), "fail", getStarLabel(starRate), stageNum, null,
            remainMoves, score, continueCount, playTime,
            remainClearCondition1, remainClearCondition2, remainClearCondition3, remainClearCondition4);
    }

    /// <summary>
    /// Category "StartItem", action "use", label: the item.
    /// </summary>
	public static void LogUseStartItem(int stageNum, string startItemType)
    {
        logEvent("StartItem", "use", startItemType, stageNum, null);
    }

    /// <summary>
    /// Category "CashItem", action "use", label: the item. Metric: remainMoves.
    /// </summary>
	public static void LogUseCashItem(int stageNum, int remainMoves, IngameItemType itemType)
    {
        logEvent("CashItem", "use", itemType.ToString(), stageNum, null, remainMoves);
    }

    /// <summary>
    /// Category "Comment", action "comment", custom dimension 1: the comment.
    /// </summary>
    public static void LogComment(int stageNum, string comment)
    {
        logEvent("Comment", "comment", string.Empty, stageNum, comment);
    }

}
