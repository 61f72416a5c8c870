using System;
using System.Collections.Generic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

public class SocialTests
{
    [Fact]
    public void FirstLoginTutorialShowsItsStepsWaitsForTheSpotlitTilesAndIsRememberedAsRead()
    {
        string device = GameRun.BootToGame();
        GameRun.StartStage(GameState.Tutorial);
        Assert.True(GameRun.RunPaced(() => TutorialMananger.Instance.IsShowingTutorial));
        GameObject tutorial = ((UITutorial)UIManager.Instance.GetUI(UIType.kTutorial)).gameObject;
        string text = "TextPanel/PanelBack/BgGroup/Text";
        Assert.Equal(GameRun.Localized("tutorial.description.1"), tutorial.transform.Find(text).GetComponent<TMPro.TextMeshProUGUI>().text);

        // The first step ends after its wait and chains to the second: tiles 0 and 1 spotlit, the arrow on them.
        TileBoard board = GameManager.Instance.m_tileBoard;
        GameObject tile = board.GetTutorialTileObject(0);
        Assert.True(GameRun.RunPaced(() => tile.layer == TutorialMananger.KtutorialLayerNumber, 5f));
        Assert.Equal(TutorialMananger.KtutorialLayerNumber, board.GetTutorialTileObject(1).layer);
        Assert.True(tutorial.transform.Find("Arrow").gameObject.activeSelf);
        Assert.Equal(GameRun.Localized("tutorial.description.2"), tutorial.transform.Find(text).GetComponent<TMPro.TextMeshProUGUI>().text);

        // A tap beside the spotlit tiles keeps it waiting; a tap on one plays it and ends the tutorial.
        Host.Tap(20f, 20f);
        Host.RunFrames(30);
        Assert.True(TutorialMananger.Instance.IsShowingTutorial);
        Vector3 screen = Camera.main.WorldToScreenPoint(tile.transform.position);
        Host.Tap(screen.x, screen.y);
        Assert.True(GameRun.RunPaced(() => !TutorialMananger.Instance.IsShowingTutorial, 5f));
        Assert.Equal(0, tile.layer);
        Assert.False(tutorial.activeSelf);

        // Read once (kNone): kept on the device, so the next start does not show it again.
        GameRun.BootToLoginScreen(device);
        Assert.Contains(1 + (int)Tutorial.CheckType.kGameStart * 10000, UserManager.Instance.UserProperty.ReadTutorialList);
        Assert.Empty(Host.Errors);
    }

    /// <summary>The Facebook stand-in's user for the next login: id, and the friends who play.</summary>
    private static void FacebookUser(string id, string friends = null)
    {
        Environment.SetEnvironmentVariable("FB_USER_ID", id);
        Environment.SetEnvironmentVariable("FB_FRIENDS", friends);
        Facebook.Unity.FacebookStandIn.Reset();
    }

    private static string NewFacebookId()
    {
        return "fb" + Guid.NewGuid().ToString("N").Substring(0, 12);
    }

    [Fact]
    public void FacebookLinkFromTheSettingsReachesTheServerWithTheStandInUsersId()
    {
        string fbId = NewFacebookId();
        FacebookUser(fbId);
        GameRun.BootToMap();
        string uid = ClientDataManager.Instance.UserUID;
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send("UI Root/CanvasPopUp/UISettingPopup", "OnClickFacebookButton");

        // Linked: local data wiped and back to login, which now logs in with the Facebook session.
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kLogin), 10f));
        Assert.Equal(fbId, GameRun.Server.UserByUid(uid).FacebookID);
        Assert.Equal(PlatformType.kFacebook, ClientDataManager.Instance.PlatformInfo.PlatformType);
    }

    [Fact]
    public void LinkedFriendIsListedAndGetsTheHeartSent()
    {
        string friendFb;
        string friendUid = NewFriend(out friendFb);

        FacebookUser(NewFacebookId(), friendFb + ":Friend");
        GameRun.BootToLoginScreen();
        TMonoSingleton<BPNetworkManager>.Instance.FacebookJoin();
        // Back at login, the Facebook session's friends are asked of the server (GetFriendsInfoList keeps the
        // first list it builds, so it is read once they came).
        Assert.True(GameRun.RunUntil(() => !GameRun.InScene(SceneType.kLogin), 10f));
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kLogin), 20f));
        Host.RunSeconds(2f);
        FriendInfo friend = ClientDataManager.Instance.GetFriendsInfoList().Find(x => x.UID == friendUid);
        Assert.Equal(friendFb, friend.PlatformUID);

        bool sent = false;
        TMonoSingleton<BPNetworkManager>.Instance.SendPlatformLife(new List<string> { friendUid }, () => sent = true);
        Assert.True(GameRun.RunUntil(() => sent, 10f));
        Assert.Contains(GameRun.Server.UserByUid(friendUid).Posts, x => x.Reward.RewardType == RewardType.kLife);
        Assert.Contains(ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos, x => x.UID == friendUid);
    }

    /// <summary>
    /// A friend: another user of the server who cleared the first stages and linked a new Facebook id. Returns the
    /// friend's uid.
    /// </summary>
    private static string NewFriend(out string friendFb, int clearedStages = 0)
    {
        friendFb = NewFacebookId();
        FacebookUser(friendFb);
        GameRun.BootToLoginScreen();
        string friendUid = ClientDataManager.Instance.UserUID;
        for (int stage = 1; stage <= clearedStages; stage++)
        {
            GameRun.ReportStage(stage);
        }
        TMonoSingleton<BPNetworkManager>.Instance.FacebookJoin();
        string fb = friendFb;
        Assert.True(GameRun.RunUntil(() => GameRun.Server.UserByUid(friendUid).FacebookID == fb, 10f));
        return friendUid;
    }

    /// <summary>
    /// A friend (another user who linked a new Facebook id), then the map of a user who linked their own Facebook
    /// account with that friend. Returns the friend's uid.
    /// </summary>
    private static string BootToMapWithFriend(int clearedStages = 1, int friendClearedStages = 0)
    {
        string friendFb;
        string friendUid = NewFriend(out friendFb, friendClearedStages);

        FacebookUser(NewFacebookId(), friendFb + ":Friend");
        string device = GameRun.BootToLoginScreen();
        for (int stage = 1; stage <= clearedStages; stage++)
        {
            GameRun.ReportStage(stage);
        }
        TMonoSingleton<BPNetworkManager>.Instance.FacebookJoin();
        Assert.True(GameRun.RunUntil(() => !GameRun.InScene(SceneType.kLogin), 10f));
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kLogin), 20f));
        GameRun.BootToLoginScreen(device);
        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        GameObject events = Host.Find(GameRun.EventPopup);
        Assert.True(GameRun.RunUntil(() => events.activeSelf, 5f));
        GameRun.Send(GameRun.EventPopup, "OnClickCancel");
        Host.RunSeconds(1f);
        return friendUid;
    }

    [Fact]
    public void HeartsScreenOpensOnTheMapAndSendsTheCheckedFriendAHeart()
    {
        string friendUid = BootToMapWithFriend();
        // Logged in with a friend and no heart sent today: the map opens the hearts screen on its send list.
        const string heart = "UI Root/CanvasPopUp/UIHeart";
        const string item = heart + "/m_sendScrollHeartList/Viewport/Content/UIHeartItem(Clone)";
        Assert.True(Host.Find(heart).activeSelf);
        Assert.Equal(GameRun.Localized("uiheart.title.1"), GameRun.Text(heart + "/m_textTitle"));
        Assert.Equal("Friend", Host.Find(item + "/m_textUserName").GetComponent<UnityEngine.UI.Text>().text);

        // The friend checked, OK: the request goes out, then the life to the server, and the row is disabled.
        GameRun.Send(item, "OnChangeToggle", true);
        GameRun.Send(heart, "OnClickOk");
        Assert.True(GameRun.RunUntil(() => Host.Find(item + "/m_sendDisableButton").activeSelf, 10f));
        Assert.Contains(GameRun.Server.UserByUid(friendUid).Posts, x => x.Reward.RewardType == RewardType.kLife);
        Assert.Contains(ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos, x => x.UID == friendUid);

        // Asking: the lives button's popup sends to the same screen in request mode, listing the friend.
        GameRun.Send("UI Root/Canvas/UICurrency", "OnClickLife");
        GameRun.Send("UI Root/CanvasPopUp/UINoHeartLeft", "OnClickAskFriends");
        Assert.Equal(GameRun.Localized("uiheart.title.2"), GameRun.Text(heart + "/m_textTitle"));
        Assert.Equal("Friend", Host.Find(heart + "/m_requestScrollHeartList/Viewport/Content/UIHeartItem(Clone)/m_textUserName").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MedalRankingListsMeAndTheFriendByStars()
    {
        BootToMapWithFriend(2);
        GameRun.Send("UI Root/Canvas/UIMainState", "OnChangeMedalRank");
        GameObject content = Host.Find("UI Root/Canvas/UIMainState/SidePanel/SidePanelObject/SidePanelPivot/BackPanel/MedalRankPanel/Scroll View");
        Assert.True(content.activeInHierarchy);
        // Two cleared stages with three stars each before a friend with none.
        List<string> rows = new List<string>();
        foreach (UIMedalRankItem row in content.GetComponentsInChildren<UIMedalRankItem>())
        {
            rows.Add(row.transform.Find("m_textUserName").GetComponent<UnityEngine.UI.Text>().text + ":" + row.transform.Find("m_textMedalCount").GetComponent<TMPro.TextMeshProUGUI>().text);
        }
        Assert.Equal(new[] { GameRun.Localized("ui.me") + ":6", "Friend:0" }, rows);
    }

    /// <summary>Plays the stage of the open stage popup and clears it with the next group played; the result shows.</summary>
    private static void PlayAndClear()
    {
        GameRun.Send("UI Root/CanvasPopUp/UIStagePopUp", "OnClickPlay");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame)));
        GameRun.StartStage(GameState.Playing);

        // The goals are taken as met and one move is left: the next group played clears the stage.
        GameManager game = GameManager.Instance;
        game.m_clearConditionChecker.m_clearCondition.m_clearConditionDictionary.Clear();
        game.m_clearConditionChecker.m_remainMoves = 1;
        TileBoard board = game.m_tileBoard;
        Predicate<Tile> free = t => board.GetTileWrapperAt(t.m_row, t.m_column) == null;
        board.FindMatchTiles();
        List<Tile> group = board.MatchedList.Find(g => g[0].m_kind == TileKind.normal && g.FindAll(free).Count >= 2);
        GameRun.Tap(group.Find(free).m_linkedGameObject.transform);
        GameObject result = Host.Find("UI Root/CanvasPopUp/UIResultPopUp");
        Assert.True(GameRun.RunPaced(() => result.activeInHierarchy, 30f));
    }

    [Fact]
    public void FirstClearPassingAFriendsLevelOpensTheBeatLevelPanelAndAReplayDoesNot()
    {
        // The friend's last cleared stage is 1; the user clears stage 2.
        BootToMapWithFriend(1, 1);
        StageMapManager.Instance.OpenStagePopup(2);
        PlayAndClear();
        Assert.True(ClientDataManager.Instance.IsBeatLevel);

        // The result's OK opens the ranking window. When the stage also raised the user's rank, that panel shows
        // first and its close turns to the beat-level panel.
        const string ranking = "UI Root/CanvasPopUp/UIRankingUp";
        GameRun.Send("UI Root/CanvasPopUp/UIResultPopUp", "OnClickOk");
        if (Host.Find(ranking + "/m_rankingUpPanelGo").activeSelf)
        {
            GameRun.Send(ranking, "Close");
        }
        Assert.True(Host.Find(ranking + "/m_BeatLevelPanelGo").activeInHierarchy);
        Assert.Equal("Friend", Host.Find(ranking + "/m_textBeatLevelFriendName").GetComponent<UnityEngine.UI.Text>().text);

        // Back on the map (which opens the next stage's popup), a replay of stage 2 reaches no new last stage.
        GameRun.Send(ranking, "Close");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        GameObject popup = Host.Find("UI Root/CanvasPopUp/UIStagePopUp");
        Assert.True(GameRun.RunPaced(() => popup.activeSelf));
        StageMapManager.Instance.OpenStagePopup(2);
        PlayAndClear();
        Assert.False(ClientDataManager.Instance.IsBeatLevel);
        Assert.Empty(Host.Errors);
    }
}
