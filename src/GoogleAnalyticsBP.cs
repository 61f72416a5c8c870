using BPProtocol;
using UnityEngine;

/// <summary>
/// Every Log method below has an empty body. Calls compile and return at once, and nothing is
/// recorded or sent.
/// </summary>
public static class GoogleAnalyticsBP
{
    // Star level에 따른 데이터 집계
    // default Star level은 없음(None)으로 표시되며, 별이 추가 되면 Bronze, Silver, Gold 순으로 변동됨

    private static readonly string none = "None";
    private static readonly string bronze = "Bronze";
    private static readonly string silver = "Silver";
    private static readonly string gold = "gold";

    /// <summary>
    /// starRate is taken but not mapped to the star labels above.
    /// </summary>
    public static void LogStageClear(int stageNum, int remainMoves, int score, int starRate, int continueCount, int playTime, BPProtocol.PlayType stageType)
    {
    }

    /// <summary>
    /// Takes boost flags, item use counts and up to four remaining clear conditions. Nothing is
    /// done with them.
    /// </summary>
    public static void LogStageProgress(PlayType stageType, bool useMissileBoost, bool useBombBoost, bool useCubeBoost,
        int oneClearItemUseCount, int colorClearItemUseCount, int changeColorItemUseCount, int shuffleItemUseCount, int createItemUseCount,
        int stageNum, string logType, int remainMoves, int score, int starRate, int continueCount, int playTime,
        int remainCondition1, int remainCondition2, int remainCondition3, int remainCondition4, string comment)
    {
    }

    /// <summary>
    /// The four remaining clear conditions are passed separately. Any unused one is still required.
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
    }

	public static void LogUseStartItem(int stageNum, string startItemType)
    {
    }

	public static void LogUseCashItem(int stageNum, int remainMoves, IngameItemType itemType)
    {
    }

    public static void LogComment(int stageNum, string comment)
    {
    }

}
