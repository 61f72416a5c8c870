/*
 * Drives the map's gacha popup through its UI handlers, then checks both the client's
 * ClientDataManager and the server's user record. It covers a gold draw, a coupon draw, and the
 * currency bar moving between canvases. It also covers a premium draw without enough gems, which
 * sends the player to the shop. A fresh account starts with one character, so a finished draw
 * shows as the count reaching 2.
 */
using System.Linq;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// The gacha popup of the map (UIMainState's gacha button), its draw panels and the server's draw.
/// </summary>
public class GachaTests
{
    private const string kGacha = "UI Root/CanvasPopUp/UIGachaPopup";

    private static int Characters()
    {
        // Sums the lists under every key of m_characters, so every character held is counted.
        return ClientDataManager.Instance.m_characters.Values.Sum(x => x.Count);
    }

    [Fact]
    public void DrawsACharacterForGold()
    {
        GameRun.BootToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickGacha");
        Assert.Equal("1000", GameRun.Text(kGacha + "/m_normalPanel/m_textPrice"));

        // false pays with gold; ACouponPaysForTheDraw passes true and the coupon is spent instead.
        GameRun.Send(kGacha + "/m_normalPanel", "OnClickGacha", false);
        Assert.True(GameRun.RunUntil(() => Characters() == 2, 10f));

        // 5000 starting gold minus the 1000 price shown above.
        Assert.Equal(4000, ClientDataManager.Instance.Gold);
        Assert.Equal(4000, GameRun.Record().Gold);
        Assert.Equal(2, GameRun.Record().CharacterInfos.Count);
        // The result shows after the draw effect: the character drawn, by name.
        GameObject result = Host.Find(kGacha + "/m_reusltPanel");
        Assert.True(GameRun.RunUntil(() => result.activeSelf, 10f));
        // Index 1 is the drawn character; index 0 is the one the account started with.
        int drawn = GameRun.Record().CharacterInfos[1].DataID;
        string name = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict[drawn].name;
        Assert.Equal(GameRun.Localized(name), GameRun.Text(kGacha + "/m_textCharacterName"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ACouponPaysForTheDraw()
    {
        GameRun.BootToMap(setup: user => user.ItemInfos.Add(new ItemInfo { ItemID = (int)IngameItemType.kItemNormalGachaCoupon, Count = 1 }));
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickGacha");
        // With a coupon held, the panel offers the coupon instead of the price.
        Assert.False(Host.Find(kGacha + "/m_normalPanel/m_gachaButton").activeSelf);
        Assert.True(Host.Find(kGacha + "/m_normalPanel/m_freeCouponButton").activeSelf);

        GameRun.Send(kGacha + "/m_normalPanel", "OnClickGacha", true);
        Assert.True(GameRun.RunUntil(() => Characters() == 2, 10f));

        Assert.Equal(0, ClientDataManager.Instance.GetItemCount(IngameItemType.kItemNormalGachaCoupon));
        Assert.Equal(0, GameRun.Record().ItemInfos.Find(x => x.ItemID == (int)IngameItemType.kItemNormalGachaCoupon).Count);
        // The coupon replaced the price, so the starting 5000 gold is untouched.
        Assert.Equal(5000, ClientDataManager.Instance.Gold);
        Assert.Equal(5000, GameRun.Record().Gold);
        // With the coupon spent, the gold button is offered again.
        Assert.True(Host.Find(kGacha + "/m_normalPanel/m_gachaButton").activeSelf);
    }

    /// <summary>The currency bar shows over the popup while it is open and goes back under its canvas on the close.</summary>
    [Fact]
    public void TheCurrencyBarGoesBackUnderItsCanvasWhenThePopupCloses()
    {
        GameRun.BootToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickGacha");
        Host.RunFrames(1);
        Assert.NotNull(Host.Find("UI Root/CanvasPopUp/UICurrency"));

        GameRun.Send(kGacha, "Close");

        Assert.NotNull(Host.Find("UI Root/Canvas/UICurrency"));
    }

    [Fact]
    public void TooFewGemsOpenTheShopOnTheGemTab()
    {
        GameRun.BootToMap(setup: user => user.Cash = 10);
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickGacha");

        GameRun.Send(kGacha + "/m_premiumPanel", "OnClickGacha", false);
        Host.RunFrames(60);

        Assert.True(Host.Find("UI Root/CanvasPopUp/UIShopPopup/m_gemScrollView").activeInHierarchy);
        // Still only the starting character and the 10 gems set at boot: nothing was drawn or
        // charged.
        Assert.Equal(1, Characters());
        Assert.Equal(10, GameRun.Record().Cash);
    }
}
