using System;
using System.Collections.Generic;
using System.Linq;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 14: the gacha popup of the map (UIMainState's gacha button), its draw panels and the server's draw.
/// </summary>
public class GachaTests
{
    private const string kGacha = "UI Root/CanvasPopUp/UIGachaPopup";

    /// <summary>
    /// A user who cleared stage 1 (reported through the game's own SendStageClear) logs in to the map on a second
    /// boot of the device; setup changes the server's record of the user before that login.
    /// </summary>
    private static void LoginToMap(Action<GameServer.UserRecord> setup = null)
    {
        string device = GameRun.BootToLoginScreen();
        bool cleared = false;
        TMonoSingleton<BPNetworkManager>.Instance.SendStageClear(1, 1000, 10, 5, 0, true, new List<ItemInfo>(), PlayType.StageTypeNormal, () => cleared = true);
        Assert.True(GameRun.RunUntil(() => cleared, 10f));
        if (setup != null)
        {
            setup(Record());
        }
        GameRun.BootToLoginScreen(device);
        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain)));
        Host.Errors.Clear();
    }

    private static GameServer.UserRecord Record()
    {
        return GameRun.Server.UserByUid(ClientDataManager.Instance.UserUID);
    }

    private static int Characters()
    {
        return ClientDataManager.Instance.m_characters.Values.Sum(x => x.Count);
    }

    [Fact]
    public void DrawsACharacterForGold()
    {
        LoginToMap();
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickGacha");
        Assert.Equal("1000", Host.Find(kGacha + "/m_normalPanel/m_textPrice").GetComponent<TMPro.TextMeshProUGUI>().text);

        GameRun.Send(kGacha + "/m_normalPanel", "OnClickGacha", false);
        Assert.True(GameRun.RunUntil(() => Characters() == 2, 10f));

        Assert.Equal(4000, ClientDataManager.Instance.Gold);
        Assert.Equal(4000, Record().Gold);
        Assert.Equal(2, Record().CharacterInfos.Count);
        // The result shows after the draw effect: the character drawn, by name.
        GameObject result = Host.Find(kGacha + "/m_reusltPanel");
        Assert.True(GameRun.RunUntil(() => result.activeSelf, 10f));
        int drawn = Record().CharacterInfos[1].DataID;
        string name = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict[drawn].name;
        Assert.Equal(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(name), Host.Find(kGacha + "/m_textCharacterName").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ACouponPaysForTheDraw()
    {
        LoginToMap(user => user.ItemInfos.Add(new ItemInfo { ItemID = (int)IngameItemType.kItemNormalGachaCoupon, Count = 1 }));
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickGacha");
        // With a coupon held, the panel offers the coupon instead of the price.
        Assert.False(Host.Find(kGacha + "/m_normalPanel/m_gachaButton").activeSelf);
        Assert.True(Host.Find(kGacha + "/m_normalPanel/m_freeCouponButton").activeSelf);

        GameRun.Send(kGacha + "/m_normalPanel", "OnClickGacha", true);
        Assert.True(GameRun.RunUntil(() => Characters() == 2, 10f));

        Assert.Equal(0, ClientDataManager.Instance.GetItemCount(IngameItemType.kItemNormalGachaCoupon));
        Assert.Equal(0, Record().ItemInfos.Find(x => x.ItemID == (int)IngameItemType.kItemNormalGachaCoupon).Count);
        Assert.Equal(5000, ClientDataManager.Instance.Gold);
        Assert.Equal(5000, Record().Gold);
        Assert.True(Host.Find(kGacha + "/m_normalPanel/m_gachaButton").activeSelf);
    }

    [Fact]
    public void TooFewGemsOpenTheShopOnTheGemTab()
    {
        LoginToMap(user => user.Cash = 10);
        GameRun.Send("UI Root/Canvas/UIMainState", "OnClickGacha");

        GameRun.Send(kGacha + "/m_premiumPanel", "OnClickGacha", false);
        Host.RunFrames(60);

        Assert.True(Host.Find("UI Root/CanvasPopUp/UIShopPopup/m_gemScrollView").activeInHierarchy);
        Assert.Equal(1, Characters());
        Assert.Equal(10, Record().Cash);
    }
}
