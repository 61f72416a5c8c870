/*
 * Xunit tests that boot the game through GameRun and Host and check the login flow, scene changes
 * and how the network layer handles errors. Several tests change shared state: the culture,
 * GameRun.Server's state and minimum version, and NetworkConfig.RequestUrl. Each puts it back in a
 * finally block or before the next request, so later tests boot against a normal server. A boot
 * returns a device string, and booting again with it logs back into the same account. This lets
 * tests check what the server kept instead of what the client holds in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// Boot, scene changes, the login scene and screen, and the network layer's error paths.
/// </summary>
public class LoginFlowTests
{
    /// <summary>
    /// The shared message popup's path. Tests press its buttons through it, and PopupMessage reads
    /// its text child.
    /// </summary>
    private const string kMessagePopup = "UI Root/CanvasPopUp/UIMessagePopUp";

    [Fact]
    public void BootRunsTheLogoSceneIntoTheLoginSceneWithEveryManager()
    {
        // No mobile network or SIM here: the country comes from the device's region.
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // The region is set to ko-KR so that the CountryCode check further down can expect "KR"
        // from the device's region.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ko-KR");
        // The try/finally restores the caller's culture even when the boot throws, so other tests
        // don't run under ko-KR.
        try
        {
            GameRun.BootToLoginScreen();
        }
        finally
        {
            // Restored before the asserts, which read values the boot already stored, so the reset
            // doesn't change them.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        Assert.True(GameRun.InScene(SceneType.kLogin));
        Assert.True(TMonoSingleton<BPNetworkManager>.Instance.IsLoggedIn);
        // A freshly booted account is expected to start with 5000 gold.
        Assert.Equal(5000, ClientDataManager.Instance.Gold);
        Assert.Equal("1.0.0", ApplicationMain.ClientVersion);
        Assert.Equal("KR", ApplicationMain.CountryCode);
        Assert.Contains(("client_version", "1.0.0"), OneSignal.SentTags);
        Assert.NotNull(TMonoSingleton<UserManager>.Instance);
        Assert.NotNull(TMonoSingleton<SoundManager>.Instance);
        Assert.NotNull(TMonoSingleton<StageManager>.Instance);
        Assert.NotNull(TMonoSingleton<IAPManager>.Instance);
        Assert.NotNull(TMonoSingleton<MissionManager>.Instance);
        Assert.NotNull(TMonoSingleton<BPNotificationManager>.Instance);
        // The login scene's UIs come from its SceneData: the login screen open, its popup closed.
        Assert.True(GameRun.RunUntil(() => Host.Find("UI Root/Canvas/UILogin/m_buttonLogin").activeInHierarchy, 10f));
        // The popup UI has already been created but is not shown, which is what the next assert
        // checks.
        Assert.IsType<UIMessagePopUp>(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMessagePopUp));
        Assert.False(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMessagePopUp).IsActive());
        // The login tags push and crash reports with the server's user id.
        string uid = ClientDataManager.Instance.UserUID;
        Assert.Contains(("user_id", uid), OneSignal.SentTags);
        // Last() must be this uid, so the login is the latest caller to set the crash-report
        // identifier.
        Assert.Equal(uid, Fabric.Crashlytics.Crashlytics.UserIdentifiers.Last());
        // On failure, the message lists every error that Host logged.
        Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));
    }

    [Fact]
    public void GuestStartEntersTheTutorialStageFirstAndTheMapAfter()
    {
        // The first start on a new device goes straight into the game at stage 1, the tutorial
        // stage. The returned device string identifies that account.
        string device = GameRun.BootToGame();
        Assert.Equal(1, TMonoSingleton<StageManager>.Instance.CurrentStageNum);
        Assert.IsType<UIGame>(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame));

        // The same device logs into the same account again. Since it has now played stage 1, the
        // login goes to the map scene instead of a stage.
        GameRun.BootToLoginScreen(device);
        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        Assert.IsType<UIMainState>(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState));
        // Leaving the login scene removes the login base UI, so GetUI returns null.
        Assert.Null(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kLoginBase));
    }

    /// <summary>
    /// State 2 and state 3 each show the server's text, and state 3 also opens a link. State 1 with
    /// minimum version 9.0.0 is above the client's 1.0.0, so it shows the localized update message
    /// and opens the store.
    /// </summary>
    [Theory]
    [InlineData(2, "0.0.1", "Server Closed.", null)]
    [InlineData(3, "0.0.1", "Maintenance Mode.", "https://www.facebook.com/ExamplePuzzle")]
    [InlineData(1, "9.0.0", "error.message.update", "store")]
    public void ServerStatusThatForbidsPlayStopsTheLoginWithItsPopup(int state, string minClientVersion, string message, string openedUrl)
    {
        GameServer.Server server = GameRun.Server;
        try
        {
            // This changes the shared test server. The finally block resets it to state 1 and
            // "0.0.1" so later boots log in normally.
            server.State = state;
            server.MinClientVersion = minClientVersion;
            GameRun.Boot();
            Assert.True(GameRun.RunUntil(() => TMonoSingleton<UIManager>.Instance.IsPopupOpened(), 30f));
            // Runs five more seconds with a predicate that never holds, to show that no login
            // follows once the popup is up.
            GameRun.RunUntil(() => false, 5f);
            Assert.False(TMonoSingleton<BPNetworkManager>.Instance.IsLoggedIn);
            // Messages that start with "error." are localization keys. Any other message is the
            // server's text, shown as it stands.
            string expected = message.StartsWith("error.") ? GameRun.Localized(message) : message;
            Assert.Equal(expected, PopupMessage());

            GameRun.Send(kMessagePopup, "OnClickOk");
            Assert.True(Host.QuitRequested);
            if (openedUrl != null)
            {
                // EndsWith is used so that only the end of the opened URL has to match the
                // expected value.
                Assert.EndsWith(openedUrl, Host.OpenedUrls.Last());
            }
        }
        finally
        {
            server.State = 1;
            server.MinClientVersion = "0.0.1";
        }
    }

    [Fact]
    public void PendingPurchaseValidationIsResentAtLoginAndARefusedOneIsDropped()
    {
        GameRun.BootToLoginScreen();
        string uid = ClientDataManager.Instance.UserUID;
        // Uses the first IAP id in the loaded data, so the pending request names a product the
        // server knows.
        int iapId = TMonoSingleton<LogicDataManager>.Instance.IAPDataStorage.IAPDataDict.Keys.First();
        IAPValidationRequest pending = new IAPValidationRequest { IapID = iapId, Receipt = "not a store receipt", DeveloperPayload = "none" };
        // Saved under the uid before the login click, so the login's start-up finds it and resends
        // it.
        TMonoSingleton<IAPManager>.Instance.SaveValidationRequestMessage(uid, pending);

        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");

        // The server refuses the receipt; the request can never pass, so it is dropped and the start goes on.
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame), 30f));
        // Nothing is stored for the uid afterwards, so the refused request is not sent again at
        // the next login.
        Assert.Null(TMonoSingleton<IAPManager>.Instance.GetValidationRequestMessage(uid));
    }

    [Fact]
    public void StageClearStoreBuyAndGachaChangeWhatTheNextLoginReturns()
    {
        string device = GameRun.BootToLoginScreen();
        BPNetworkManager network = TMonoSingleton<BPNetworkManager>.Instance;
        bool cleared = false, bought = false;
        // The clear is sent only from the enter request's callback, because the server must see
        // the stage entered first.
        network.SendStageEnter(1, PlayType.StageTypeNormal, new System.Collections.Generic.List<ItemInfo>(), () =>
            network.SendStageClear(1, 5000, 20, 10, 0, true, new System.Collections.Generic.List<ItemInfo>(), PlayType.StageTypeNormal, () => cleared = true));
        Assert.True(GameRun.RunUntil(() => cleared, 10f));
        int cash = ClientDataManager.Instance.Cash;
        int item = ClientDataManager.Instance.GetItemCount(IngameItemType.hammer);
        // The assertions below show that stock 11 costs 10 cash and gives one hammer.
        network.TryStoreStockBuy(11, () => bought = true);
        Assert.True(GameRun.RunUntil(() => bought, 10f));

        // The next login on this device: stage 1 is cleared, so the start goes to the map, where the gacha is.
        GameRun.BootToLoginScreen(device);
        Assert.Equal(1, ClientDataManager.Instance.LastClearedStage);
        Assert.Equal(cash - 10, ClientDataManager.Instance.Cash);
        Assert.Equal(item + 1, ClientDataManager.Instance.GetItemCount(IngameItemType.hammer));
        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain), 30f));
        int characters = CharacterCount();
        int gold = ClientDataManager.Instance.Gold;
        // Pack index 1 is used to draw one character. The call's two false flags are passed as
        // they stand.
        TMonoSingleton<BPNetworkManager>.Instance.TryGachaCharacter(TMonoSingleton<LogicDataManager>.Instance.GachaStockDataStorage.GachaStockDataPack[1], false, false);
        Assert.True(GameRun.RunUntil(() => CharacterCount() == characters + 1, 10f));

        GameRun.BootToLoginScreen(device);
        Assert.Equal(characters + 1, CharacterCount());
        // A lower gold balance after the reload shows the server charged for the gacha.
        Assert.True(ClientDataManager.Instance.Gold < gold);
        Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));
    }

    [Fact]
    public void BadSessionKeyRelogsInAndResendsTheRequestThroughNetworkManager()
    {
        GameRun.BootToLoginScreen();
        string uid = ClientDataManager.Instance.UserUID;
        string key = ClientDataManager.Instance.LastSessionKey;
        // A stale session key makes the server refuse the next request. NetworkManager has to log
        // in again and resend it on its own.
        TMonoSingleton<NetworkManager>.Instance.SetSessionData(new AuthenticationSessionInfo { UID = uid, SessionKey = "stale" });

        StoreStockBuyResultMessage result = null;
        TMonoSingleton<NetworkManager>.Instance.RequestMessage<StoreStockBuyRequestMessage, StoreStockBuyResultMessage>(
            new StoreStockBuyRequestMessage { StockId = 11 }, r => result = r, e => Assert.Fail(e.ToString()));

        Assert.True(GameRun.RunUntil(() => result != null, 10f));
        // A reward containing item 1 shows that the resent buy really ran, rather than only the
        // relogin.
        Assert.Contains(result.RewardResult.ItemInfos, i => i.ItemID == 1);
        Assert.NotEqual(key, ClientDataManager.Instance.LastSessionKey);
        // No popup is open, so the recovery happened without the user seeing it.
        Assert.False(TMonoSingleton<UIManager>.Instance.IsPopupOpened());

        // The number of a request before the server's last is refused as InvalidChecksum: a request without an
        // answer counts only once the relogin has resent it.
        key = ClientDataManager.Instance.LastSessionKey;
        // The request number is set two below the server's last. For example, a last of 40 gives
        // 38, so the next request is not numbered past the server's count and is refused.
        TMonoSingleton<NetworkManager>.Instance.SetSessionData(new AuthenticationSessionInfo { UID = uid, SessionKey = key, RequestNum = GameRun.Record().LastRequestNum - 2 });
        bool changed = false;
        TMonoSingleton<NetworkManager>.Instance.RequestMessage(
            new BPProtocol.ServiceModel.Requests.CharacterChangeRequest { UID = ClientDataManager.Instance.CurrentCharacter.m_uid }, () => changed = true, e => Assert.Fail(e.ToString()));

        Assert.True(GameRun.RunUntil(() => changed, 10f));
        // A new session key shows that this refusal also went through a relogin before the change
        // succeeded.
        Assert.NotEqual(key, ClientDataManager.Instance.LastSessionKey);
    }

    [Fact]
    public void ABundleServerThatStaysDownEndsTheVersionCheckWithNoNewVersion()
    {
        GameRun.BootToLoginScreen();
        // Binding port 0 gets a free port. Stopping the listener right away leaves a URL whose
        // connections are refused.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/";
        closed.Stop();
        AssetBundleDownLoader downloader = TMonoSingleton<AssetBundleDownLoader>.Instance;
        downloader.SetURL(url, url);
        bool? isNewVersion = null;

        downloader.StartCoroutine(downloader.CheckNewVersion(r => isNewVersion = r));

        // The 60-second limit leaves room for the downloader to retry before it gives up.
        Assert.True(GameRun.RunUntil(() => isNewVersion != null, 60f));
        // Failing to reach the server ends the check with false, not with an error or no callback.
        Assert.False(isNewVersion.Value);
    }

    [Fact]
    public void LoginOnAnotherDeviceSendsThisOneBackToLogin()
    {
        GameRun.BootToLoginScreen();
        int logins = 0;
        // Counts LoginScene loads from here on. The final check expects exactly one, so a repeated
        // scene load fails the test.
        Host.SceneLoaded += scene => logins += scene == "LoginScene" ? 1 : 0;
        // The same account logs in elsewhere: the server replaces the session this device holds.
        UserManager user = TMonoSingleton<UserManager>.Instance;
        bool other = false;
        // Logs in with the same credentials through NetworkManager, which replaces this device's
        // session on the server. Errors from this call are ignored.
        TMonoSingleton<NetworkManager>.Instance.RequestMessage<UserLoginRequestMessage, UserLoginResultMessage>(
            new UserLoginRequestMessage { ID = user.UserProperty.userID, Password = user.UserProperty.userPW, PlatformInfo = new PlatformInfo() }, r => other = true, e => { });
        Assert.True(GameRun.RunUntil(() => other, 10f));

        // The buy must not succeed with the replaced session. Its success callback fails the test.
        TMonoSingleton<BPNetworkManager>.Instance.TryStoreStockBuy(11, () => Assert.Fail("bought"));
        Assert.True(GameRun.RunUntil(() => TMonoSingleton<UIManager>.Instance.IsPopupOpened(), 10f));
        Assert.Equal(GameRun.Localized("error.message.sessionkeyinvalid"), PopupMessage());
        GameRun.Send(kMessagePopup, "OnClickOk");
        Assert.True(GameRun.RunUntil(() => logins == 1 && GameRun.InScene(SceneType.kLogin), 30f));
    }

    [Fact]
    public void AMessageThatTheXButtonOpensStaysOpenForItsOwnButtons()
    {
        GameRun.BootToLoginScreen();
        bool ok = false;
        UIMessagePopUp popUp = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
        // The X button's action opens the same popup type again with a second message. The test
        // checks that closing the first message leaves the second one up.
        popUp.SetMassegePopUp(BPMessageType.kOkAndCancel, message: "first", actionXButton: () =>
            ((UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp)).SetMassegePopUp(message: "second", actionOk: () => ok = true));

        // The method name's casing matches the popup's handler.
        GameRun.Send(kMessagePopup, "OnclickXbutton");
        // Runs two seconds so that any delayed close of the first message would already have
        // happened.
        GameRun.RunUntil(() => false, 2f);
        Assert.True(Host.Find(kMessagePopup).activeSelf);
        Assert.Equal("second", PopupMessage());
        GameRun.Send(kMessagePopup, "OnClickOk");
        Assert.True(ok);
    }

    [Fact]
    public void ConnectionFailureOffersARetryThatResendsTheRequest()
    {
        GameRun.BootToLoginScreen();
        // The real URL is kept so it can be put back before the retry.
        string url = NetworkConfig.RequestUrl;
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        // Same closed-port method: the first request fails to connect.
        NetworkConfig.RequestUrl = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/request";
        closed.Stop();
        bool bought = false;
        int item = ClientDataManager.Instance.GetItemCount(IngameItemType.hammer);
        TMonoSingleton<BPNetworkManager>.Instance.TryStoreStockBuy(11, () => bought = true);

        Assert.True(GameRun.RunUntil(() => Host.Find(kMessagePopup).activeSelf, 20f));
        Assert.Equal(GameRun.Localized("error.message.network1"), PopupMessage());
        // Restored before Ok, so the retry that Ok triggers reaches the real server.
        NetworkConfig.RequestUrl = url;
        GameRun.Send(kMessagePopup, "OnClickOk");
        Assert.True(GameRun.RunUntil(() => bought, 10f));
        Assert.Equal(item + 1, ClientDataManager.Instance.GetItemCount(IngameItemType.hammer));
    }

    [Fact]
    public void ABuyWhoseAnswerWasLostIsChargedOnceWhenRetried()
    {
        // The game scene is used because it has the currency UI that opens the shop.
        GameRun.BootToGame();
        int cash = ClientDataManager.Instance.Cash;
        int gold = ClientDataManager.Instance.Gold;
        // Between the game and the server, a proxy that loses the first answer: the buy is done, the game sees a
        // failed request.
        string url = NetworkConfig.RequestUrl;
        // Finds a free port for the proxy in the same way.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string proxyUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        HttpListener proxy = new HttpListener();
        proxy.Prefixes.Add(proxyUrl);
        proxy.Start();
        int answers = 0;
        // The proxy forwards each request's body and content type to the real URL. It replaces
        // only the first answer with an empty 502, so the server has done the buy while the client
        // sees a failed request.
        Task.Run(async () =>
        {
            HttpClient server = new HttpClient();
            while (proxy.IsListening)
            {
                HttpListenerContext context = await proxy.GetContextAsync();
                // Reads exactly ContentLength64 bytes, which is the whole form the client posted.
                ByteArrayContent form = new ByteArrayContent(new BinaryReader(context.Request.InputStream).ReadBytes((int)context.Request.ContentLength64));
                form.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                byte[] answer = await (await server.PostAsync(url, form)).Content.ReadAsByteArrayAsync();
                // The post-increment makes this true only for the first request.
                if (answers++ == 0)
                {
                    context.Response.StatusCode = 502;
                    answer = new byte[0];
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        });
        NetworkConfig.RequestUrl = proxyUrl + "request";
        try
        {
            // The shop's 1000 gold for 10 gems, confirmed; the lost answer offers a Retry.
            GameRun.Send("UI Root/Canvas/UICurrency", "OnClickBuyCoin");
            // Temp_Purchase on stock 92 asks for confirmation, and the Ok that follows sends the
            // buy.
            GameRun.Send("UI Root/CanvasPopUp/UIShopPopup/m_coinScrollView/m_coinScrollViewContents/Stock92", "Temp_Purchase");
            GameRun.Send(kMessagePopup, "OnClickOk");
            Assert.True(GameRun.RunUntil(() => PopupMessage() == GameRun.Localized("error.message.network1"), 10f));
            // Ok on the network error popup is the retry. It must end in the purchase success
            // message.
            GameRun.Send(kMessagePopup, "OnClickOk");
            Assert.True(GameRun.RunUntil(() => PopupMessage() == GameRun.Localized("uimessage.purchase.success"), 10f));
        }
        finally
        {
            // Put back even when an assert fails, so later tests talk to the server directly.
            NetworkConfig.RequestUrl = url;
            proxy.Stop();
        }
        // Both the server's record and the client show a single charge. For example, 100 cash and
        // 0 gold become 90 and 1000, not 80 and 2000.
        Assert.Equal(new[] { cash - 10, gold + 1000 }, new[] { GameRun.Record().Cash, GameRun.Record().Gold });
        Assert.Equal(new[] { cash - 10, gold + 1000 }, new[] { ClientDataManager.Instance.Cash, ClientDataManager.Instance.Gold });
    }

    private static string PopupMessage()
    {
        // The message text sits under the popup's MessageBack child.
        return GameRun.Text(kMessagePopup + "/MessageBack/Text");
    }

    private static int CharacterCount()
    {
        // m_characters holds lists of characters. Their counts are summed, so characters are
        // counted whatever their grouping.
        return ClientDataManager.Instance.m_characters.Values.Sum(list => list.Count);
    }
}
