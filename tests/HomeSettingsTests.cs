/*
 * Exercises the user home and the settings popup by sending UI handler calls, then compares the
 * client's ClientDataManager with the server's user record. Home tests buy decorations for gold or
 * gems and place or drag them on the wall and furniture grids. They check that cells are saved
 * when home is left, and visit an NPC's home. Settings tests cover sound, push, language, coupons
 * and support, and further tests cover the day's event popup, the rating prompt and the notice
 * queue. Most tests end by checking that Host.Errors is empty, so nothing was logged as an error
 * on the way.
 */
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

public class HomeSettingsTests
{
    private const string Home = "UI Root/Canvas/UIUserHome";
    /// <summary>
    /// List items are named DecoItem followed by the decoration id.
    /// </summary>
    private const string Decorations = Home + "/CollectionPanel/Scroll View/Viewport/Content/";
    /// <summary>
    /// In these tests UIDecoItemToggle (2) lists the clock (decoration 3), and UIDecoItemToggle (4)
    /// lists the lamp (5) and sofa (6).
    /// </summary>
    private const string Tabs = Home + "/CollectionPanel/TogglesLayout/";
    private const string Message = "UI Root/CanvasPopUp/UIMessagePopUp";
    private const string Settings = "UI Root/CanvasPopUp/UISettingPopup";

    private static void ToMyHome()
    {
        // The scene change takes time, so the helper waits up to 30 s for kUserHome before any
        // home UI is used.
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickMyHomeScene");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kUserHome), 30f));
    }

    /// <summary>A list item's buy button (gold or gems), confirmed; runs until the server has the decoration.</summary>
    private static void Buy(int decoId, bool isGold)
    {
        // The buy button opens a confirmation in the message popup; its OK sends the purchase.
        GameRun.Send(Decorations + "DecoItem" + decoId, "OnClickBuyItem", isGold);
        GameRun.Send(Message, "OnClickOk");
        // The buy is complete only once the server record lists the decoration; the two extra
        // frames let the client redraw the list before the next step.
        Assert.True(GameRun.RunUntil(() => GameRun.Record().DecoList.Exists(x => x.DecoID == decoId), 10f));
        Host.RunFrames(2);
    }

    private static void Place(int decoId)
    {
        // Selecting the item starts a placement at its first cell (cell 10 for the clock); the
        // home's place handler then puts it in the room.
        GameRun.Send(Decorations + "DecoItem" + decoId, "OnClickPlaceDecoration");
        GameRun.Send(Home, "OnClickPlaceDecoItem");
    }

    [Fact]
    public void BoughtDecorationIsPlacedInTheRoomAndSavedToTheServerOnLeavingHome()
    {
        GameRun.BootToMap();
        GameServer.UserRecord user = GameRun.Record();
        int gold = user.Gold;
        ToMyHome();
        // Opens the tab holding the clock, so DecoItem3 exists to be bought.
        GameRun.Send(Tabs + "UIDecoItemToggle (2)", "OnChangedToggle", true);
        Buy(3, true);
        // The clock costs 300 gold, taken on the server record and mirrored by the client.
        Assert.Equal(gold - 300, user.Gold);
        Assert.Equal(user.Gold, ClientDataManager.Instance.Gold);

        Place(3);
        Assert.NotNull(Host.Find("DecorationPrefab/WallDecorationGrid/deco_3"));
        GameRun.Send(Home, "Close");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        // Cells reach the server only when home is left; 10 is the clock's cell with no drag.
        Assert.Equal(10, user.DecoList.Find(x => x.DecoID == 3).Index);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// A bought wall item (decoration 3, placed at first in cell 10) dragged by that much from where it stands, then
    /// placed; back on the map.
    /// </summary>
    private static void PlaceAWallItemDraggedBy(float x, float y)
    {
        GameRun.BootToMap();
        ToMyHome();
        GameRun.Send(Tabs + "UIDecoItemToggle (2)", "OnChangedToggle", true);
        Buy(3, true);
        GameRun.Send(Decorations + "DecoItem3", "OnClickPlaceDecoration");
        // The dim behind the buy's popup fades out first.
        Host.RunSeconds(1f);
        // The drag starts on the item's current screen position, so x and y are offsets from where
        // it stands.
        Vector3 item = Host.Find(Home + "/SelectPanel/CurrentItemPack/CurrentItem").transform.position;

        // Runs the frame count returned by Host.Drag, plus one frame so the drop is handled before
        // the place call.
        Host.RunFrames(Host.Drag(item.x, item.y, item.x + x, item.y + y, 0.5f) + 1);
        GameRun.Send(Home, "OnClickPlaceDecoItem");
        GameRun.Send(Home, "Close");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
    }

    [Fact]
    public void ADragMovesTheItemBeingPlacedByACell()
    {
        // Past the event system's drag threshold (64 px here), short of two 35 px cells to the right.
        PlaceAWallItemDraggedBy(66f, 0f);

        // One cell to the right: 10 + 1 = 11.
        Assert.Equal(11, GameRun.Record().DecoList.Find(x => x.DecoID == 3).Index);
        ToMyHome();
        // The room is rebuilt from the saved cell: 11 × 35 = 385 along the wall grid.
        Assert.Equal(new Vector3(385f, 0f, 0f), Host.Find("DecorationPrefab/WallDecorationGrid/deco_3").transform.localPosition);
    }

    [Fact]
    public void AWallItemIsPlacedOnTheFourthRowOfItsGrid()
    {
        // Three 35 px cells up, from the first row to the fourth of the wall's 80 cells.
        PlaceAWallItemDraggedBy(0f, 110f);

        // 80 cells in four rows makes rows of 20; 110 px is three 35 px cells with 5 to spare, so
        // 10 + 3 × 20 = 70.
        Assert.Equal(70, GameRun.Record().DecoList.Find(x => x.DecoID == 3).Index);
    }

    [Fact]
    public void LockedDecorationCostsGemsAndAnOccupiedSpotTakesNothingUntilReleased()
    {
        GameRun.BootToMap();
        GameServer.UserRecord user = GameRun.Record();
        int cash = user.Cash;
        ToMyHome();
        GameRun.Send(Tabs + "UIDecoItemToggle (4)", "OnChangedToggle", true);
        // The lamp is bought with gold; only the sofa below is paid in gems.
        Buy(5, true);
        // The sofa needs 10 stars: below that it is bought with gems, on both sides.
        Buy(6, false);
        // Only the sofa's gem price, 15, is taken.
        Assert.Equal(cash - 15, user.Cash);
        Assert.Equal(user.Cash, ClientDataManager.Instance.Cash);

        // The lamp (1x2) takes cells 10 and 30; the sofa (2x2) starts on 9 and would cover them.
        Place(5);
        Place(6);
        // The sofa's cells 9, 10, 29 and 30 overlap the lamp's 10 and 30, so the placement is
        // refused and nothing is added to the grid.
        Assert.Null(Host.Find("DecorationPrefab/FurnitureGrid/deco_6"));
        // Cancel ends the refused placement before the lamp is released.
        GameRun.Send(Home, "OnClickCancel");
        GameRun.Send(Decorations + "DecoItem5", "OnClickReleaseDecoration");
        Place(6);
        // Once released, the lamp leaves the room and the sofa fits on cell 9.
        Assert.Null(Host.Find("DecorationPrefab/FurnitureGrid/deco_5"));
        Assert.NotNull(Host.Find("DecorationPrefab/FurnitureGrid/deco_6"));

        GameRun.Send(Home, "Close");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        // A released decoration is saved with Index -1.
        Assert.Equal(-1, user.DecoList.Find(x => x.DecoID == 5).Index);
        Assert.Equal(9, user.DecoList.Find(x => x.DecoID == 6).Index);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UnlockedDecorationPaidWithGemsChargesGemsAndTheNextLoginAgrees()
    {
        // BootToMap returns the device, used below to start again as the same account.
        string device = GameRun.BootToMap();
        GameServer.UserRecord user = GameRun.Record();
        int gold = user.Gold, cash = user.Cash;
        ToMyHome();
        GameRun.Send(Tabs + "UIDecoItemToggle (2)", "OnChangedToggle", true);
        // The clock needs no stars: 300 gold or 3 gems; the gems are chosen.
        Buy(3, false);
        // Paid in gems: 3 come off the cash and gold stays as it was.
        Assert.Equal(cash - 3, user.Cash);
        Assert.Equal(gold, user.Gold);
        Assert.Equal(user.Cash, ClientDataManager.Instance.Cash);

        // A new boot on the same device reloads the account from the server, so the client's
        // values here come from the server record.
        GameRun.BootToLoginScreen(device);
        Assert.Equal(cash - 3, ClientDataManager.Instance.Cash);
        Assert.Equal(gold, ClientDataManager.Instance.Gold);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void VisitedNpcHomeShowsTheNpcsRoomAndCharacters()
    {
        GameRun.BootToMap();
        // SetFriendInfo comes before Open and OnClickUserHome, so the visit goes to this NPC.
        FriendInfo npc = TMonoSingleton<NPCManager>.Instance.GetNPCList()[0];
        ((UIFriendInfo)UIManager.Instance.GetUI(UIType.kFriendInfo)).SetFriendInfo(npc);
        UIManager.Instance.Open(UIType.kFriendInfo);
        GameRun.Send("UI Root/CanvasPopUp/UIFriendInfo", "OnClickUserHome");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kUserHome), 30f));

        // NpcDecorationData 1: the clock on cell 2 and the lamp on cell 10; wallpaper and flooring stay the room's.
        Assert.Equal(new Vector3(70f, 0f, 0f), Host.Find("DecorationPrefab/WallDecorationGrid/deco_3").transform.localPosition);
        // Cell 10 × 35 = 350, as cell 2 × 35 = 70 for the clock above.
        Assert.Equal(new Vector3(350f, 0f, 0f), Host.Find("DecorationPrefab/FurnitureGrid/deco_5").transform.localPosition);
        Assert.Equal("Wallpaper", Host.Find("DecorationPrefab/Wallpaper").GetComponent<SpriteRenderer>().sprite.name);
        // A visit shows the friend panel in place of the decoration collection.
        Assert.True(Host.Find(Home + "/FriendPanel").activeInHierarchy);
        Assert.False(Host.Find(Home + "/CollectionPanel").activeInHierarchy);
        // The NPC's characters fill the character list.
        Assert.NotNull(Host.Find(Home + "/m_uiCharacterList/Viewport/Content/UICharacterItem(Clone)/Cell0"));
        Assert.Empty(Host.Errors);
    }
    [Fact]
    public void SettingsKeepTheSoundAndPushTogglesAndTheChosenLanguageOnTheDevice()
    {
        string device = GameRun.BootToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send(Settings, "OnClickBGM");
        GameRun.Send(Settings, "OnClickFX");
        GameRun.Send(Settings, "OnClickPush");
        GameRun.Send(Settings, "Close");
        // Each key defaults to 1 when missing, so a sum of 0 means all three toggles were written
        // as 0.
        Assert.Equal(0, PlayerPrefs.GetInt("Bgm", 1) + PlayerPrefs.GetInt("Sound", 1) + PlayerPrefs.GetInt("Push", 1));

        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send(Settings, "OnClickLanguage");
        GameRun.Send(Settings + "/m_languagePanel/Panel/Scroll View/Viewport/Content/" + SupportLanguage.kSpanish, "SetToggle", true);
        // Applying a language reloads to the login scene, after which the string bag answers in
        // Spanish.
        GameRun.Send(Settings, "ApplyLanguageSetting");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kLogin), 30f));
        Assert.Equal("Aceptar", LogicDataManager.Instance.StringBagStorage.GetString("common.ui.ok"));

        // The next start of the program reads them back.
        GameRun.BootToLoginScreen(device);
        Assert.Equal(SupportLanguage.kSpanish, LogicDataManager.Instance.StringBagStorage.CurrentLanguage);
        // All three toggles are still off after the restart, read back from PlayerPrefs.
        Assert.False(SoundManager.Instance.IsBGMOn() || SoundManager.Instance.IsFXOn() || ClientDataManager.Instance.PushOn);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ACouponPaysOnceAndItsReuseAndAWrongCodeGetTheirOwnMessagesOnTheMap()
    {
        GameRun.BootToMap();
        int cash = ClientDataManager.Instance.Cash;
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        // The same code twice, then an unknown one; a null entry in messages means no message
        // popup is expected.
        string[] codes = { "WELCOME100", "WELCOME100", "NOSUCHKEY" };
        string[] messages = { null, GameRun.Localized("message_coupon_is_used_number"), GameRun.Localized("message_coupon_is_wrong") };
        for (int i = 0; i < codes.Length; i++)
        {
            GameRun.Send(Settings, "OnClickCoupon");
            Host.Find(Settings + "/m_couponInputField").GetComponent<UnityEngine.UI.InputField>().text = codes[i];
            GameRun.Send(Settings, "OnClickCouponSend");
            // UINetworkWait shows until the answer arrives, so its hiding means the answer was
            // handled.
            Assert.True(GameRun.RunUntil(() => !Host.Find("UI Root/TopmostCanvas/UINetworkWait").activeSelf, 10f));
            if (messages[i] != null)
            {
                Assert.Equal(messages[i], GameRun.Text(Message + "/MessageBack/Text"));
                GameRun.Send(Message, "OnClickOk");
                // One second lets the message popup close before the next code is entered.
                Host.RunSeconds(1f);
            }
        }

        // Only the first use paid: 100 gems once, on both sides.
        Assert.Equal(cash + 100, ClientDataManager.Instance.Cash);
        Assert.Equal(cash + 100, GameRun.Record().Cash);
        Assert.True(GameRun.InScene(SceneType.kMain));
    }

    [Fact]
    public void SupportMailCarriesTheUserAndTheAchievementsOpenOnThePlayServices()
    {
        GameRun.BootToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickSetting");
        GameRun.Send(Settings, "OnClickCustomerService");
        GameRun.Send(Settings, "OnClickCSError");
        // The latest URL opened is the mail link, unescaped so its subject and body compare as
        // text.
        string mail = System.Uri.UnescapeDataString(Host.OpenedUrls[Host.OpenedUrls.Count - 1]);
        Assert.StartsWith("mailto:support@studio.example?subject=[Error report]&body=Channel: Guest\nUID: " + ClientDataManager.Instance.UserUID + "\n", mail);
        GameRun.Send(Settings, "OnClickGameCenter");
        // The game-center button shows the achievements screen.
        Assert.Contains("achievements", GooglePlayGames.PlayGamesStandIn.ScreensShown);
    }

    /// <summary>The day's event popup opens over the map; closed with "don't show again today" ticked, it stays away for the day.</summary>
    [Fact]
    public void EventPopupShowsOnEachStartUntilClosedWithItsTodayToggle()
    {
        // BootToMap saw it open and closed it unticked: the next start shows it again.
        string device = GameRun.BootToMap();
        LoginToMap(device);
        GameObject events = Host.Find(GameRun.EventPopup);
        // The popup opens a moment after the map, so up to 5 s is allowed.
        Assert.True(GameRun.RunUntil(() => events.activeSelf, 5f));
        // Ticks the today toggle; the true argument lets an inactive child be found too.
        events.GetComponentInChildren<UnityEngine.UI.Toggle>(true).isOn = true;
        GameRun.Send(GameRun.EventPopup, "OnClickCancel");

        LoginToMap(device);
        // Two seconds for the popup to appear, which it must not do.
        Host.RunSeconds(2f);
        Assert.False(Host.Find(GameRun.EventPopup).activeSelf);
    }

    /// <summary>A popup's open animation gives the touch back at its end; its close animation hides it.</summary>
    [Fact]
    public void AClosedPopupHidesAtTheEndOfItsCloseAnimation()
    {
        // BootToMap saw the day's event popup open and closed it.
        GameRun.BootToMap();

        // Inactive after its close animation; touch is enabled, so the open animation gave it
        // back.
        Assert.False(Host.Find(GameRun.EventPopup).activeSelf);
        Assert.False(UIManager.Instance.IsTouchDisabled());
    }

    private static void LoginToMap(string device)
    {
        // Boots the device to the login screen and presses login, then waits for the map scene.
        GameRun.BootToLoginScreen(device);
        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
    }

    [Fact]
    public void RatingPromptShowsOnceADayAndItsOkIsRememberedAndOpensTheStore()
    {
        GameRun.BootToMap();
        // A three-star clear from stage 15 on raises the chance to 100.
        UIManager.Instance.RaiseRatingPopupChance(100);
        // A chance of 100 shows the prompt and saves the day it showed as LastRatingDay.
        Assert.True(UIManager.Instance.CheckRatingPopup());
        Assert.True(Host.Find("UI Root/CanvasPopUp/UIRatingPopup").activeInHierarchy);
        // The saved value is the UTC day of the month.
        Assert.Equal(System.DateTime.UtcNow.Day, PlayerPrefs.GetInt("LastRatingDay"));
        UIManager.Instance.RaiseRatingPopupChance(100);
        // Same day, so even a chance of 100 shows nothing.
        Assert.False(UIManager.Instance.CheckRatingPopup());

        GameRun.Send("UI Root/CanvasPopUp/UIRatingPopup", "OnClickOk");
        // OK records AlreadyRated and opens UIManager.StoreURL.
        Assert.Equal(1, PlayerPrefs.GetInt("AlreadyRated"));
        Assert.Equal(UIManager.Instance.StoreURL, Host.OpenedUrls[Host.OpenedUrls.Count - 1]);
    }

    [Fact]
    public void NoticesShowOneAfterAnotherAndTheSameOneOnlyOnce()
    {
        GameRun.BootToMap();
        TMPro.TextMeshProUGUI message = Host.Find("UI Root/CanvasOverUI/UINotice/m_noticeMessage").GetComponent<TMPro.TextMeshProUGUI>();
        NoticeManager.Instance.CreateNotice(NoticeType.Mission, 1, null, "first", null);
        NoticeManager.Instance.CreateNotice(NoticeType.Mission, 2, null, "second", null);
        // Same type and id 1 as the first notice, so it is dropped rather than queued.
        NoticeManager.Instance.CreateNotice(NoticeType.Mission, 1, null, "first again", null);
        Host.RunFrames(2);
        // Only the first shows; the others wait their turn.
        Assert.Equal("first", message.text);
        // 0.5 s appear, 1 s idle, 0.5 s disappear, then the next.
        Host.RunSeconds(2.1f);
        // 2.1 s covers the first notice's 2 s cycle, so the second has started.
        Assert.Equal("second", message.text);
        Host.RunSeconds(2.1f);
        // After the second nothing is left: the duplicate never showed, and the text keeps the
        // last message.
        Assert.False(NoticeManager.Instance.Showing);
        Assert.Equal("second", message.text);
    }
}
