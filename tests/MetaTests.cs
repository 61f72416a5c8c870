/*
 * End-to-end tests of the game's meta features: characters, the daily roulette, missions and
 * achievements, and mail. Each test boots the client against the test server, optionally reshaping
 * the server's user record first through a setup delegate. It then drives the UI by sending
 * messages to objects named by their scene-hierarchy path, and advances simulated time so requests
 * and animations finish. Each test keeps the record from GameRun.Record after boot and reads it
 * again after each action. That way both the client state and what the server stored are checked
 * to agree.
 */
using System;
using System.Collections.Generic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>Characters, the daily roulette, missions and achievements, mail.</summary>
public class MetaTests
{
    /// <summary>
    /// Path to a cloned mail row under the side panel; both mail tests send clicks to it and read
    /// its description text.
    /// </summary>
    private const string kMailRows = "UI Root/Canvas/UIMainState/SidePanel/SidePanelObject/SidePanelPivot/BackPanel/MailPanel/Scroll View/Viewport/Content/UIMailItem(Clone)";

    /// <summary>A life from another new user to this one (a post in its mail).</summary>
    private static void LifeFromFriend(string uid)
    {
        // The life is sent through the client's own network manager, so the client is first booted
        // far enough to reach the server.
        GameRun.BootToLoginScreen();
        bool sent = false;
        // The send takes a list of recipient UIDs and reports completion only through its
        // callback, which sets the flag polled below.
        TMonoSingleton<BPNetworkManager>.Instance.SendPlatformLife(new List<string> { uid }, () => sent = true);
        // RunUntil gives false if the flag is still unset after 10 seconds, which fails the test
        // instead of leaving the life unsent.
        Assert.True(GameRun.RunUntil(() => sent, 10f));
    }

    /// <summary>A failed play of stage 2 costs a life; a friend sends one.</summary>
    private static void LostALifeAndGotOne(GameServer.UserRecord user)
    {
        // A failed report leaves 4 of 5 lives, so the friend's life sits in the mail rather than
        // being lost at the cap.
        GameRun.ReportStage(2, isClear: false);
        LifeFromFriend(user.UID);
    }

    /// <summary>
    /// Gives each listed id a new character instance with its own UID, so repeated ids yield
    /// separate characters, but adds each id to the collection list only once. For example,
    /// Own(record, 1004, 1004) adds two CharacterInfos and one list entry.
    /// </summary>
    private static void Own(GameServer.UserRecord user, params int[] ids)
    {
        foreach (int id in ids)
        {
            user.CharacterInfos.Add(new CharacterInfo { DataID = id, UID = Guid.NewGuid().ToString("N") });
            if (!user.CharacterCollectionInfo.CharacterList.Contains(id))
            {
                user.CharacterCollectionInfo.CharacterList.Add(id);
            }
        }
    }

    [Fact]
    public void CharacterSceneSetsCurrentClaimsACollectionAndCombinesThree()
    {
        GameRun.BootToMap(setup: record =>
        {
            // Clearing first makes the owned set exactly two each of 1004 to 1006, which the later
            // counts and the collection reward depend on.
            record.CharacterInfos.Clear();
            record.CharacterCollectionInfo.CharacterList.Clear();
            Own(record, 1004, 1004, 1005, 1005, 1006, 1006);
            // The current character starts as a 1004, so selecting 1006 below is a visible change.
            record.CurrentCharacter = record.CharacterInfos[0].UID;
        });
        GameServer.UserRecord user = GameRun.Record();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickCharacterScene");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kCharacter), 30f));

        // Owned first, higher ids first: the first row is 1006, 1005, 1004. Info popup, then select.
        GameRun.Send("UI Root/Canvas/UICharacterSelect/m_uiCharacterList/Viewport/Content/UICharacterItem(Clone)/Cell0", "OnClickCharacter");
        Assert.Equal("Character 6", GameRun.Text("UI Root/CanvasPopUp/UICharacterInfoPopup/m_textCharacterName"));
        GameRun.Send("UI Root/CanvasPopUp/UICharacterInfoPopup", "OnClickSelect");
        Host.RunSeconds(1f);
        // The selection must reach both the client cache and the server record, where
        // CurrentCharacter is a UID resolved back to a data id.
        Assert.Equal(1006, ClientDataManager.Instance.CurrentCharacter.m_id);
        Assert.Equal(1006, user.CharacterInfos.Find(x => x.UID == user.CurrentCharacter).DataID);

        // Collection 1 (1004-1006) is complete: its reward is 10 cash, once.
        GameRun.Send("UI Root/Canvas/UICharacterSelect/m_uicharacterCollectionScrollList/Viewport/Content/UICharacterCollectionItem(Clone)", "OnClickGetRewrad");
        Host.RunSeconds(1f);
        // 110 is the starting 100 cash plus the collection's 10.
        Assert.Equal(110, ClientDataManager.Instance.Cash);
        Assert.Equal(new List<int> { 1 }, user.CharacterCollectionInfo.CompletedCollectionList);

        // Three grade-2 characters and 500 gold make one grade-3 character.
        GameRun.Send("UI Root/Canvas/UICharacterSelect", "OnClickCombineScene");
        string row = "UI Root/CanvasPopUp/UICharacterCombine/m_uiCharacterList/Viewport/Content/UICharacterItem(Clone)/";
        GameRun.Send(row + "Cell0", "OnClickCharacter");
        GameRun.Send(row + "Cell1", "OnClickCharacter");
        GameRun.Send(row + "Cell2", "OnClickCharacter");
        GameRun.Send("UI Root/CanvasPopUp/UICharacterCombine", "OnClickCombine");
        Host.RunSeconds(1f);
        // 4500 is 5000 gold minus the 500 the combine costs.
        Assert.Equal(4500, ClientDataManager.Instance.Gold);
        List<int> owned = user.CharacterInfos.ConvertAll(x => x.DataID);
        // Six owned, three consumed and one made gives 4; the new character is appended last, so
        // owned[3] is the result.
        Assert.Equal(4, owned.Count);
        Assert.Contains(owned[3], new[] { 1002, 1003 });
        Assert.True(Host.Find("UI Root/CanvasPopUp/UICharacterCombine/m_resultPopup").activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CharacterSortMenuOpensWithItsLabelsAndSortsByGrade()
    {
        GameRun.BootToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickCharacterScene");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kCharacter), 30f));
        const string select = "UI Root/Canvas/UICharacterSelect";

        // Invokes the toggle's isOn setter with true, which opens the sort menu.
        GameRun.Send(select + "/m_characterSortToggle", "set_isOn", true);
        // Before any choice, the Collected option is the checked one.
        Assert.True(Host.Find(select + "/m_sortGroupGo/Collected/Check").activeInHierarchy);
        Assert.Equal("Grade", GameRun.Text(select + "/m_sortGroupGo/Grade/m_textSortGrade"));
        GameRun.Send(select, "OnClickSortItem", (int)CharacterSortType.kGrade);

        // The menu closes; the highest grade comes first, under the sort's label.
        Assert.False(Host.Find(select + "/m_sortGroupGo").activeSelf);
        Assert.Equal("Grade", GameRun.Text(select + "/m_textCurrentSortType"));
        // Highest grade over all character data; starting at 0 assumes grades are not negative.
        int top = 0;
        foreach (ElneFen.Logic.CharacterData character in TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict.Values)
        {
            top = Math.Max(top, character.grade);
        }
        Assert.Equal(top, Host.Find(select + "/m_uiCharacterList/Viewport/Content/UICharacterItem(Clone)/Cell0").GetComponent<UICharacterCell>().CharacterData.grade);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RouletteGivesAFreeSpinThenAPaidOne()
    {
        GameRun.BootToMap();
        GameServer.UserRecord user = GameRun.Record();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickDailyReward");
        Host.RunSeconds(1f);
        // The roulette has 8 slots, loaded when the popup opens.
        Assert.Equal(8, ClientDataManager.Instance.DailyRewardInfo.Count);
        Assert.Equal("Free Spin", GameRun.Text("UI Root/CanvasPopUp/UIDailyReward/m_textButtonStart"));

        GameRun.Send("UI Root/CanvasPopUp/UIDailyReward", "OnClickStart");
        // Nine seconds covers the spin animation and the reward request.
        Host.RunSeconds(9f);
        Assert.False(ClientDataManager.Instance.IsDailyRewardFree());
        Assert.StartsWith("You got", GameRun.Text("UI Root/CanvasPopUp/UIDailyReward/m_textReward"));
        // Once the free spin is used, the button shows the 5 cash price instead of the free label.
        Assert.Equal("5", GameRun.Text("UI Root/CanvasPopUp/UIDailyReward/m_textButtonStart"));
        Assert.Equal(user.Gold, ClientDataManager.Instance.Gold);
        Assert.Equal(user.Cash, ClientDataManager.Instance.Cash);

        // Cash before the paid spin. Its change, measured from cash minus 5, is the prize's cash,
        // which is 0 when the prize is not cash.
        int cash = user.Cash;
        // The result is dismissed before the second spin is started.
        GameRun.Send("UI Root/CanvasPopUp/UIDailyReward", "OnClickOk");
        GameRun.Send("UI Root/CanvasPopUp/UIDailyReward", "OnClickStart");
        Host.RunSeconds(9f);
        // The price (5 cash) is paid; a cash prize is 5 or 20.
        Assert.Contains(user.Cash - (cash - 5), new[] { 0, 5, 20 });
        Assert.Equal(user.Cash, ClientDataManager.Instance.Cash);
        Assert.Equal(user.Gold, ClientDataManager.Instance.Gold);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PaidSpinWithTooLittleCashOpensTheShopAndSendsNothing()
    {
        GameRun.BootToMap(setup: user =>
        {
            // A claim time of now uses up today's free spin; 4 cash is one short of the 5 price.
            user.LastDailyRewardClaimTime = DateTime.UtcNow;
            user.Cash = 4;
        });
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickDailyReward");
        Host.RunSeconds(1f);
        GameRun.Send("UI Root/CanvasPopUp/UIDailyReward", "OnClickStart");
        Host.RunSeconds(1f);
        Assert.True(Host.Find("UI Root/CanvasPopUp/UIShopPopup").activeSelf);
        // The server record still has 4 cash, so no spin was charged.
        Assert.Equal(4, GameRun.Record().Cash);
    }

    [Fact]
    public void PlayCompletesMissionsAndAchievementsWhoseRewardsAreClaimed()
    {
        GameRun.BootToMap();
        GameServer.UserRecord user = GameRun.Record();
        // Clearing stage 1 completed "clear 1 stage", reported to Google Play.
        UIAchievementItemData clearOne = TMonoSingleton<AchievementManager>.Instance.AchievementItemDataDict[1];
        Assert.Equal(clearOne.MaxProgress, clearOne.CurrentProgress);
        Assert.Contains(("achievement_1", 100.0), GooglePlayGames.PlayGamesStandIn.ReportedAchievements);

        // A play that meets every daily mission's goal: the server counts its play log, the toast shows.
        MissionManager missions = TMonoSingleton<MissionManager>.Instance;
        // Each call feeds one daily mission counter: blocks broken, horizontal specials made, and
        // blocks destroyed in one move. The stage report then adds two skill uses.
        missions.AddBrokenBlock(100);
        missions.AddSpecialBlockCreationCount(TileKind.special_horizontal, 5);
        missions.RecordBlockDestroyCountInOneMove(8);
        GameRun.ReportStage(2, skillUseCount: 2);
        // A short wait is enough for the mission toast to appear.
        Host.RunSeconds(0.2f);
        Assert.Equal("Mission complete!", GameRun.Text("UI Root/CanvasOverUI/UINotice/m_noticeMessage"));
        // The first mission is taken before claiming, so the same object can be checked after the
        // reward request.
        UIMissionItemData first = missions.MissionItemDataList[0];
        Assert.All(missions.MissionItemDataList, x => Assert.Equal(x.MaxMissionProgress, x.CurrentMissionProgress));

        GameRun.Send("UI Root/Canvas/UIMainState/m_uiDailyMissionPanel/m_contents/m_missionItemPrefab(Clone)", "TryGetReward");
        Host.RunSeconds(1f);
        Assert.True(first.IsAlreadyCleared);
        Assert.True(user.MissionList.Find(x => x.MissionID == first.MissionData.ID).IsClear);
        // Claiming one mission moves the all-clear mission to progress 1.
        Assert.Equal(1, missions.AllClearMission.CurrentMissionProgress);

        int gold = ClientDataManager.Instance.Gold;
        GameRun.Send("UI Root/Canvas/UIMainState/m_uiAchievementPanel/m_contents/m_achievementItemPrefab(Clone)", "TryGetReward");
        Host.RunSeconds(1f);
        // The "clear 1 stage" achievement pays 100 gold.
        Assert.Equal(gold + 100, ClientDataManager.Instance.Gold);
        Assert.True(clearOne.IsAlreadyCleared);
        // Claiming achievement 1 makes achievement 2 appear in the list.
        Assert.True(TMonoSingleton<AchievementManager>.Instance.AchievementItemDataDict.ContainsKey(2));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MailListsALifeFromAFriendAndClaimsIt()
    {
        GameRun.BootToMap(setup: LostALifeAndGotOne);
        GameServer.UserRecord user = GameRun.Record();
        // The failed play left 4 lives; the friend's life waits in the mail.
        Assert.Equal(4, ClientDataManager.Instance.LifeInfo.Value);
        Assert.Equal("A heart from a friend.", GameRun.Text(kMailRows + "/m_textDescription"));

        GameRun.Send(kMailRows, "OnClickItem");
        Host.RunSeconds(1f);
        Assert.Equal(5, ClientDataManager.Instance.LifeInfo.Value);
        // Claiming removes the post from the server, and the empty-mail panel shows.
        Assert.Empty(user.Posts);
        Assert.True(Host.Find("UI Root/Canvas/UIMainState/SidePanel/SidePanelObject/SidePanelPivot/BackPanel/MailPanel/NoMessagePanel").activeSelf);
    }

    [Fact]
    public void MailClaimsLivesOnlyUpToMaxLife()
    {
        GameRun.BootToMap(setup: record =>
        {
            // Two lives are in the mail while the user has 4 of 5.
            LostALifeAndGotOne(record);
            LifeFromFriend(record.UID);
        });
        GameServer.UserRecord user = GameRun.Record();

        // Lives 4 of 5 and two lives in the mail: claim all takes one.
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickReceiveAllMailItem");
        Host.RunSeconds(1f);
        Assert.Equal(5, ClientDataManager.Instance.LifeInfo.Value);
        // One post is left on the server; claim-all stopped at the cap.
        Assert.Single(user.Posts);

        // At full lives the last one is refused without a request.
        GameRun.Send(kMailRows, "OnClickItem");
        Host.RunSeconds(1f);
        Assert.Single(user.Posts);
        // At 5 lives a message popup shows, and the post count stays at one.
        Assert.True(Host.Find("UI Root/CanvasPopUp/UIMessagePopUp").activeSelf);
    }
}
