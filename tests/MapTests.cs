using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

public class MapTests
{
    private const string Map = "StageMapPivot/StageMap0/";
    private const string Popup = "UI Root/CanvasPopUp/UIStagePopUp";

    /// <summary>A touch on the screen where the map object shows.</summary>
    private static void Tap(string path)
    {
        GameRun.Tap(Host.Find(path).transform);
    }

    [Fact]
    public void MapShowsStagesStarsBonusAndRivalsAndATapOnAStageOpensItsPopup()
    {
        // BootToMap has seen the day's event popup open over the map and closed it.
        GameRun.BootToMap(1);

        Assert.Equal("1", GameRun.Text(Map + "StageIcons/Stage1/TextStage"));
        Assert.True(Host.Find(Map + "StageIcons/Stage1/StarRates/Stars/map_star02 (2)").activeSelf);
        Assert.False(Host.Find(Map + "StageIcons/Stage2/StarRates/Stars/map_star02 (0)").activeSelf);
        Assert.True(Host.Find(Map + "StageIcons/Stage2/Colider").GetComponent<BoxCollider2D>().enabled);
        Assert.False(Host.Find(Map + "StageIcons/Stage3/Colider").GetComponent<BoxCollider2D>().enabled);
        Assert.Equal("3/9", GameRun.Text(Map + "BonusStages/BonusStageIcon(Clone)/TextStar"));
        Assert.Equal(Host.Find(Map + "StageIcons/Stage2").transform.position, Host.Find("StageMapPivot/MYIconPivot").transform.position + Vector3.forward);
        Assert.NotEmpty(Object.FindObjectsOfType<MapUserCharIcon>());

        Tap(Map + "StageIcons/Stage2");

        Assert.True(Host.Find(Popup).activeSelf);
        Assert.Equal("Level 2", GameRun.Text(Popup + "/m_textStageLevel"));
        Assert.Equal(2, TMonoSingleton<StageManager>.Instance.CurrentStageNum);
        Assert.True(Host.Find("UI Root/CanvasPopUp/UIRank").activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PlayOnTheStagePopupEntersTheStageWithTheChosenStarterItemAndLoadsTheGame()
    {
        GameRun.BootToMap(1);
        Tap(Map + "StageIcons/Stage2");
        int missiles = ClientDataManager.Instance.GetUserItemCount((IngameItemType)6);
        Host.Find(Popup + "/BoostItem/BoostItem0").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        GameRun.Send(Popup, "OnClickToggleButton", 0);

        GameRun.Send(Popup, "OnClickPlay");

        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame), 30f));
        Assert.Equal(missiles - 1, ClientDataManager.Instance.GetUserItemCount((IngameItemType)6));
        Assert.True(TMonoSingleton<GameManager>.Instance.m_useStartItemMissile);
        Assert.Equal(2, TMonoSingleton<StageManager>.Instance.CurrentStageNum);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PlayWithNoLivesLeftOpensTheNoHeartPopupAndStaysOnTheMap()
    {
        GameRun.BootToMap(1);
        Tap(Map + "StageIcons/Stage2");
        ClientDataManager.Instance.LifeInfo.Value = 0;

        GameRun.Send(Popup, "OnClickPlay");
        Host.RunSeconds(2f);

        Assert.True(Host.Find("UI Root/CanvasPopUp/UINoHeartLeft").activeSelf);
        Assert.True(GameRun.InScene(SceneType.kMain));
    }

    /// <summary>
    /// Back on the map after clearing the next stage, my icon walks on to the stage after it; the bonus stage
    /// of the section opens (its icon plays Open and its popup shows) only when the clear brings the section's
    /// stars to the bonus stage's need (9: its three stages at three stars), otherwise the next stage's popup shows.
    /// </summary>
    [Theory]
    [InlineData(3, true)]
    [InlineData(1, false)]
    public void AfterAClearMyIconWalksOnAndTheBonusStageOpensWhenTheStarsReachItsNeed(int stars, bool bonusOpens)
    {
        GameRun.BootToMap(2);
        Tap(Map + "StageIcons/Stage3");
        GameRun.Send(Popup, "OnClickPlay");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame), 30f));
        StageSpec spec = TMonoSingleton<StageManager>.Instance.GetStageSpec(3);
        // What the game records and reports on the clear.
        int score = stars == 3 ? spec.Star3Score : spec.Star1Score;
        ClientDataManager.Instance.SetStageClearInfo(PlayType.StageTypeNormal, 3, score, stars);
        GameRun.ReportStage(3, score);

        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kMain);
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        GameObject events = Host.Find(GameRun.EventPopup);
        Assert.True(GameRun.RunUntil(() => events.activeSelf, 5f));
        GameRun.Send(GameRun.EventPopup, "OnClickCancel");
        // The map waits a second of wall-clock time before the walk. A tap on the next stage as my icon gets there
        // is not taken while the bonus stage's alert scrolls to its icon.
        Transform next = Host.Find(Map + "StageIcons/Stage4").transform;
        Assert.True(GameRun.RunPaced(() => (Vector2)Host.Find("StageMapPivot/MYIconPivot").transform.position == (Vector2)next.position));
        GameRun.Tap(next);
        GameObject popup = Host.Find(Popup);
        Assert.True(GameRun.RunPaced(() => popup.activeSelf));
        Assert.Equal(bonusOpens ? "Bonus Level 1" : "Level 4", GameRun.Text(Popup + "/m_textStageLevel"));

        Assert.Equal((Vector2)Host.Find(Map + "StageIcons/Stage4").transform.position, (Vector2)Host.Find("StageMapPivot/MYIconPivot").transform.position);
        Assert.Equal(bonusOpens ? PlayType.StageTypeBonus : PlayType.StageTypeNormal, TMonoSingleton<StageManager>.Instance.CurrentStageType);
        Assert.Equal(bonusOpens ? 1 : 4, TMonoSingleton<StageManager>.Instance.CurrentStageNum);
        Assert.True(Host.Find(Map + "BonusStages/BonusStageIcon(Clone)").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(bonusOpens ? "Open" : "Close"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheBonusStageIconIsOpenOnceItsStagesAreClearedWithAllStarsAndATapOpensItsPopup()
    {
        // Bonus stage 1 needs the nine stars of stages 1 to 3.
        GameRun.BootToMap(3);
        GameObject icon = Host.Find(Map + "BonusStages/BonusStageIcon(Clone)");
        Assert.Equal("9/9", GameRun.Text(Map + "BonusStages/BonusStageIcon(Clone)/TextStar"));
        Assert.True(icon.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle"));

        GameRun.Tap(icon.transform);

        Assert.True(Host.Find(Popup).activeSelf);
        Assert.Equal((PlayType.StageTypeBonus, 1), (TMonoSingleton<StageManager>.Instance.CurrentStageType, TMonoSingleton<StageManager>.Instance.CurrentStageNum));
    }

    [Fact]
    public void TappingARivalOnTheMapOpensTheirProfile()
    {
        GameRun.BootToMap(1);
        MapUserIconElement rival = Object.FindObjectsOfType<MapUserCharIcon>()[0].transform.Find("Users/User0").GetComponent<MapUserIconElement>();

        GameRun.Tap(rival.transform);

        Assert.True(Host.Find("UI Root/CanvasPopUp/UIFriendInfo").activeSelf);
        Assert.Equal(rival.GetFriendInfo().CurrentCharacter, Host.Find("UI Root/CanvasPopUp/UIFriendInfo/FriendInfoPanel/FriendName").GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(Host.Find(Popup).activeSelf);
    }
}
