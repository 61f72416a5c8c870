using PelbeLor.Library;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The shop's tiles (stock items for gems, real-money products through the billing stand-in).
/// The shop is opened from the currency bar of the game scene, where a new device's first login lands.
/// </summary>
public class ShopTests
{
    private const string kShop = "UI Root/CanvasPopUp/UIShopPopup";
    private const string kGemTab = kShop + "/m_gemScrollView/m_gemScrollViewContents/";
    private const string kCoinTab = kShop + "/m_coinScrollView/m_coinScrollViewContents/";
    private const string kPackageTab = kShop + "/m_packageScrollView/m_packageScrollViewContents/";
    private const string kMessage = "UI Root/CanvasPopUp/UIMessagePopUp";

    /// <summary>A new device's first login (the tutorial stage), then a currency bar button that opens the shop.</summary>
    private static void OpenShop(string currencyButton)
    {
        GameRun.BootToGame();
        StandInStore.Reset();
        GameRun.Send("UI Root/Canvas/UICurrency", currencyButton);
    }

    private static string MessageText()
    {
        return GameRun.Text(kMessage + "/MessageBack/Text");
    }

    /// <summary>The one tab the shop shows.</summary>
    private static string ShownTab()
    {
        return Assert.Single(new[] { "m_packageScrollView", "m_gemScrollView", "m_coinScrollView" }, view => Host.Find(kShop + "/" + view).activeSelf);
    }

    private static bool Loading()
    {
        return Host.Find("UI Root/TopmostCanvas/UINetworkWait").activeSelf;
    }

    [Fact]
    public void ShopBuysStockItemsWithGems()
    {
        OpenShop("OnClickBuyCoin");
        Assert.Equal("m_coinScrollView", ShownTab());
        ClientDataManager data = ClientDataManager.Instance;

        // Coin tab: 1000 gold for 10 gems, after the confirmation.
        GameRun.Send(kCoinTab + "Stock92", "Temp_Purchase");
        Assert.Equal(GameRun.Localized("ui.buyitem.confirm"), MessageText());
        GameRun.Send(kMessage, "OnClickOk");
        Assert.True(GameRun.RunUntil(() => data.Cash == 90, 10f));
        Assert.Equal(6000, data.Gold);
        Assert.Equal(GameRun.Localized("uimessage.purchase.success"), MessageText());

        // The tab toggles switch the list shown.
        GameRun.Send(kShop + "/m_toggleGem", "set_isOn", true);
        Assert.Equal("m_gemScrollView", ShownTab());
        // Package tab: five of booster 1 (three given at join) for 40 gems.
        GameRun.Send(kShop + "/m_togglePackage", "set_isOn", true);
        Assert.Equal("m_packageScrollView", ShownTab());
        GameRun.Send(kPackageTab + "Stock15", "BuyPackage");
        GameRun.Send(kMessage, "OnClickOk");
        Assert.True(GameRun.RunUntil(() => data.Cash == 50, 10f));
        Assert.Equal(8, data.GetItemCount(IngameItemType.hammer));

        GameServer.UserRecord record = GameRun.Record();
        Assert.Equal(50, record.Cash);
        Assert.Equal(6000, record.Gold);
        Assert.Equal(8, record.ItemInfos.Find(x => x.ItemID == 1).Count);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RealMoneyPurchaseEndsUnpaid()
    {
        OpenShop("OnClickBuyCash");
        Assert.Equal("m_gemScrollView", ShownTab());
        string before = MessageText();

        GameRun.Send(kGemTab + "IAP1", "Temp_Purchase");
        Assert.True(GameRun.RunUntil(() => StandInStore.Purchases.Count == 1 && !Loading(), 10f));

        // The store was asked for the product with the server's payload and declined it: no receipt, nothing
        // to validate, no gems on either side, no success popup.
        Assert.Equal("gem_pack_100", StandInStore.Purchases[0].ProductId);
        Assert.False(string.IsNullOrEmpty(StandInStore.Purchases[0].Payload));
        Assert.Null(StandInStore.Purchases[0].Receipt);
        Assert.Null(TMonoSingleton<IAPManager>.Instance.GetValidationRequestMessage(ClientDataManager.Instance.UserUID));
        Assert.Equal(100, ClientDataManager.Instance.Cash);
        Assert.Equal(100, GameRun.Record().Cash);
        Assert.Equal(before, MessageText());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ApprovedPurchaseIsValidatedByTheServer()
    {
        OpenShop("OnClickBuyCoin");
        StandInStore.ApproveNextPurchase();

        GameRun.Send(kCoinTab + "IAP3", "Temp_Purchase");
        Assert.True(GameRun.RunUntil(() => ClientDataManager.Instance.Gold == 15000 && !Loading(), 10f));

        Assert.Equal(PurchaseProcessingResult.Complete, StandInStore.Purchases[0].Result);
        Assert.Equal(15000, GameRun.Record().Gold);
        // Validated: the request kept for a resend at login is gone.
        Assert.Null(TMonoSingleton<IAPManager>.Instance.GetValidationRequestMessage(ClientDataManager.Instance.UserUID));
        Assert.Equal(GameRun.Localized("uimessage.purchase.success"), MessageText());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void StockBeyondTheBalanceIsRefusedWithoutAsking()
    {
        OpenShop("OnClickBuyCoin");
        ClientDataManager data = ClientDataManager.Instance;
        // 100 gems: two packs of 5000 gold (45 each) leave 10.
        for (int i = 0; i < 2; i++)
        {
            int cash = data.Cash;
            GameRun.Send(kCoinTab + "Stock93", "Temp_Purchase");
            GameRun.Send(kMessage, "OnClickOk");
            Assert.True(GameRun.RunUntil(() => data.Cash == cash - 45, 10f));
        }

        GameRun.Send(kCoinTab + "Stock93", "Temp_Purchase");

        Assert.Equal(GameRun.Localized("error.message.lack.gem"), MessageText());
        Assert.Equal(10, data.Cash);
        Assert.Equal(10, GameRun.Record().Cash);
        Assert.Equal(15000, GameRun.Record().Gold);
    }

    /// <summary>
    /// A starter the user has none of, picked on the stage popup, opens its buy popup; bought with
    /// gold, the purchase message's OK leaves the stage popup (showing the one bought) and the buy popup closed for
    /// good, and the stage popup's close leaves no popup open.
    /// </summary>
    [Fact]
    public void AStarterBoughtFromTheStagePopupLeavesItsBuyPopupClosed()
    {
        const string stage = "UI Root/CanvasPopUp/UIStagePopUp";
        const string buy = "UI Root/CanvasPopUp/UIBuyItemPopUp";
        GameRun.BootToMap(1, user => user.ItemInfos.RemoveAll(x => x.ItemID == 6));
        StageMapManager.Instance.OpenStagePopup(2);
        Host.RunSeconds(1f);
        GameRun.Send(stage, "OnClickToggleButton", 0);
        Host.RunSeconds(1f);
        GameRun.Send(buy, "OnClickBuytem", 1);
        Assert.True(GameRun.RunUntil(() => Host.Find(kMessage).activeSelf && MessageText() == GameRun.Localized("uimessage.purchase.success"), 10f));
        Host.RunSeconds(1f);

        GameRun.Send(kMessage, "OnClickOk");
        Host.RunSeconds(1f);
        Assert.False(Host.Find(buy).activeSelf);
        Assert.True(Host.Find(stage).activeSelf);
        Assert.Equal("1", GameRun.Text(stage + "/BoostItem/BoostItem0/Text"));

        GameRun.Send(stage, "OnClickClose");
        Host.RunSeconds(1f);
        Assert.False(Host.Find(stage).activeSelf);
        Assert.False(Host.Find(buy).activeSelf);
        Assert.False(TMonoSingleton<UIManager>.Instance.IsPopupOpened());
    }
}
