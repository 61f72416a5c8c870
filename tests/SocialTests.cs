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
        // The friend: another user of the server who linked that Facebook id.
        string friendFb = NewFacebookId();
        FacebookUser(friendFb);
        GameRun.BootToLoginScreen();
        string friendUid = ClientDataManager.Instance.UserUID;
        TMonoSingleton<BPNetworkManager>.Instance.FacebookJoin();
        Assert.True(GameRun.RunUntil(() => GameRun.Server.UserByUid(friendUid).FacebookID == friendFb, 10f));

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
}
