using System.Collections.Generic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

public class HomeSettingsTests
{
    private const string Home = "UI Root/Canvas/UIUserHome";
    private const string Decorations = Home + "/CollectionPanel/Scroll View/Viewport/Content/";
    private const string Tabs = Home + "/CollectionPanel/TogglesLayout/";
    private const string Message = "UI Root/CanvasPopUp/UIMessagePopUp";
    private const string Settings = "UI Root/CanvasPopUp/UISettingPopup";

    /// <summary>A user who cleared stage 1 logs in on the same device again: the map. Returns the device.</summary>
    private static string BootToMap(string device = null)
    {
        device = GameRun.BootToLoginScreen(device);
        bool cleared = false;
        TMonoSingleton<BPNetworkManager>.Instance.SendStageClear(1, 1000, 10, 5, 0, true, new List<ItemInfo>(), PlayType.StageTypeNormal, () => cleared = true);
        Assert.True(GameRun.RunUntil(() => cleared, 10f));
        GameRun.BootToLoginScreen(device);
        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        Host.RunSeconds(1f);
        return device;
    }

    private static GameServer.UserRecord Record()
    {
        return GameRun.Server.UserByUid(ClientDataManager.Instance.UserUID);
    }

    private static void ToMyHome()
    {
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickMyHomeScene");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kUserHome), 30f));
    }

    /// <summary>A list item's buy button (gold or gems), confirmed; runs until the server has the decoration.</summary>
    private static void Buy(int decoId, bool isGold)
    {
        GameRun.Send(Decorations + "DecoItem" + decoId, "OnClickBuyItem", isGold);
        GameRun.Send(Message, "OnClickOk");
        Assert.True(GameRun.RunUntil(() => Record().DecoList.Exists(x => x.DecoID == decoId), 10f));
        Host.RunFrames(2);
    }

    private static void Place(int decoId)
    {
        GameRun.Send(Decorations + "DecoItem" + decoId, "OnClickPlaceDecoration");
        GameRun.Send(Home, "OnClickPlaceDecoItem");
    }

    [Fact]
    public void BoughtDecorationIsPlacedInTheRoomAndSavedToTheServerOnLeavingHome()
    {
        BootToMap();
        GameServer.UserRecord user = Record();
        int gold = user.Gold;
        ToMyHome();
        GameRun.Send(Tabs + "UIDecoItemToggle (2)", "OnChangedToggle", true);
        Buy(3, true);
        Assert.Equal(gold - 300, user.Gold);
        Assert.Equal(user.Gold, ClientDataManager.Instance.Gold);

        Place(3);
        Assert.NotNull(Host.Find("DecorationPrefab/WallDecorationGrid/deco_3"));
        GameRun.Send(Home, "Close");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        Assert.Equal(10, user.DecoList.Find(x => x.DecoID == 3).Index);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LockedDecorationCostsGemsAndAnOccupiedSpotTakesNothingUntilReleased()
    {
        BootToMap();
        GameServer.UserRecord user = Record();
        int cash = user.Cash;
        ToMyHome();
        GameRun.Send(Tabs + "UIDecoItemToggle (4)", "OnChangedToggle", true);
        Buy(5, true);
        // The sofa needs 10 stars: below that it is bought with gems, on both sides.
        Buy(6, false);
        Assert.Equal(cash - 15, user.Cash);
        Assert.Equal(user.Cash, ClientDataManager.Instance.Cash);

        // The lamp (1x2) takes cells 10 and 30; the sofa (2x2) starts on 9 and would cover them.
        Place(5);
        Place(6);
        Assert.Null(Host.Find("DecorationPrefab/FurnitureGrid/deco_6"));
        GameRun.Send(Home, "OnClickCancel");
        GameRun.Send(Decorations + "DecoItem5", "OnClickReleaseDecoration");
        Place(6);
        Assert.Null(Host.Find("DecorationPrefab/FurnitureGrid/deco_5"));
        Assert.NotNull(Host.Find("DecorationPrefab/FurnitureGrid/deco_6"));

        GameRun.Send(Home, "Close");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        Assert.Equal(-1, user.DecoList.Find(x => x.DecoID == 5).Index);
        Assert.Equal(9, user.DecoList.Find(x => x.DecoID == 6).Index);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void VisitedNpcHomeShowsTheNpcsRoomAndCharacters()
    {
        BootToMap();
        FriendInfo npc = TMonoSingleton<NPCManager>.Instance.GetNPCList()[0];
        ((UIFriendInfo)UIManager.Instance.GetUI(UIType.kFriendInfo)).SetFriendInfo(npc);
        UIManager.Instance.Open(UIType.kFriendInfo);
        GameRun.Send("UI Root/CanvasPopUp/UIFriendInfo", "OnClickUserHome");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kUserHome), 30f));

        // NpcDecorationData 1: the clock on cell 2 and the lamp on cell 10; wallpaper and flooring stay the room's.
        Assert.Equal(new Vector3(70f, 0f, 0f), Host.Find("DecorationPrefab/WallDecorationGrid/deco_3").transform.localPosition);
        Assert.Equal(new Vector3(350f, 0f, 0f), Host.Find("DecorationPrefab/FurnitureGrid/deco_5").transform.localPosition);
        Assert.Equal("Wallpaper", Host.Find("DecorationPrefab/Wallpaper").GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(Host.Find(Home + "/FriendPanel").activeInHierarchy);
        Assert.False(Host.Find(Home + "/CollectionPanel").activeInHierarchy);
        Assert.NotNull(Host.Find(Home + "/m_uiCharacterList/Viewport/Content/UICharacterItem(Clone)/Cell0"));
        Assert.Empty(Host.Errors);
    }
    [Fact]
    public void SettingsKeepTheSoundAndPushTogglesAndTheChosenLanguageOnTheDevice()
    {
        string device = BootToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send(Settings, "OnClickBGM");
        GameRun.Send(Settings, "OnClickFX");
        GameRun.Send(Settings, "OnClickPush");
        GameRun.Send(Settings, "Close");
        Assert.Equal(0, PlayerPrefs.GetInt("Bgm", 1) + PlayerPrefs.GetInt("Sound", 1) + PlayerPrefs.GetInt("Push", 1));

        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send(Settings, "OnClickLanguage");
        GameRun.Send(Settings + "/m_languagePanel/Panel/Scroll View/Viewport/Content/" + SupportLanguage.kSpanish, "SetToggle", true);
        GameRun.Send(Settings, "ApplyLanguageSetting");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kLogin), 30f));
        Assert.Equal("Aceptar", LogicDataManager.Instance.StringBagStorage.GetString("common.ui.ok"));

        // The next start of the program reads them back.
        GameRun.BootToLoginScreen(device);
        Assert.Equal(SupportLanguage.kSpanish, LogicDataManager.Instance.StringBagStorage.CurrentLanguage);
        Assert.False(SoundManager.Instance.IsBGMOn() || SoundManager.Instance.IsFXOn() || ClientDataManager.Instance.PushOn);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UnknownCouponIsRefusedWithAPopupWhoseOkGoesBackToLogin()
    {
        BootToMap();
        GameServer.UserRecord user = Record();
        int gold = user.Gold, cash = user.Cash;
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send(Settings, "OnClickCoupon");
        ((UnityEngine.UI.InputField)Host.Find(Settings + "/m_couponInputField").GetComponent<UnityEngine.UI.InputField>()).text = "NOSUCHKEY";
        GameRun.Send(Settings, "OnClickCouponSend");
        Assert.True(GameRun.RunUntil(() => Host.Find(Message).activeInHierarchy, 10f));
        Assert.Equal(gold, user.Gold);
        Assert.Equal(cash, user.Cash);
        GameRun.Send(Message, "OnClickOk");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kLogin), 30f));
    }

    [Fact]
    public void SupportMailCarriesTheUserAndTheAchievementsOpenOnThePlayServices()
    {
        BootToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send(Settings, "OnClickCustomerService");
        GameRun.Send(Settings, "OnClickCSError");
        string mail = System.Uri.UnescapeDataString(Host.OpenedUrls[Host.OpenedUrls.Count - 1]);
        Assert.StartsWith("mailto:support@studio.example?subject=[Error report]&body=Channel: Guest\nUID: " + ClientDataManager.Instance.UserUID + "\n", mail);
        GameRun.Send(Settings, "OnClickGameCenter");
        Assert.Contains("achievements", GooglePlayGames.PlayGamesStandIn.ScreensShown);
    }
    [Fact]
    public void ScratchEvent()
    {
        BootToMap();
        System.IO.File.WriteAllText("/tmp/social2/log.txt", Program.Show(Host.Find("UI Root/CanvasPopUp").transform, 0) + "\nERR " + string.Join("\n", Host.Errors) + "\nkeys " );
        Assert.Fail("x");
    }
}
