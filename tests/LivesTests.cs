/*
 * Checks lives on both the client's ClientDataManager and the server's user record. Leaving the
 * tutorial stage costs one of five lives, and the no-hearts popup shows the refill time and buys a
 * heart or three hours of unlimited life. Lives refill one per half hour up to five, and going to
 * the background schedules a lives-full notification. With unlimited life running, leaving play
 * costs no life and play needs none.
 */
using System;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// Lives. A new device's first login lands in the tutorial stage; leaving it (GameManager.GameQuit, what
/// the pause popup's quit calls) costs a life.
/// </summary>
public class LivesTests
{
    private const string kNoHeartLeft = "UI Root/CanvasPopUp/UINoHeartLeft";

    /// <summary>Boots a device to the tutorial stage; with loseLife, leaves it, and the life is gone.</summary>
    private static void EnterGame(bool loseLife, string device = null)
    {
        GameRun.BootToGame(device);
        if (loseLife)
        {
            bool reported = false;
            // The test waits for GameQuit's callback, so the loss has been reported before
            // anything is checked.
            GameManager.Instance.GameQuit(false, () => reported = true);
            Assert.True(GameRun.RunUntil(() => reported, 10f));
        }
    }

    [Fact]
    public void NoHeartsPopupShowsTheRefillAndBuysAHeart()
    {
        EnterGame(true);
        ClientDataManager data = ClientDataManager.Instance;
        // Five lives minus the one lost on leaving.
        Assert.Equal(4, data.LifeInfo.Value);
        // The bar redraws at most once a second (of the clock the code reads).
        Assert.True(GameRun.RunPaced(() => GameRun.Text("UI Root/Canvas/UICurrency/m_textLife") == "4"));

        GameRun.Send("UI Root/Canvas/UICurrency", "OnClickLife");

        Assert.Equal(GameRun.Localized("common.ui.noheartleft.refilltime"), GameRun.Text(kNoHeartLeft + "/m_textMessage"));
        // The refill takes 30 minutes; 29:59 allows for a second passing before the text was
        // drawn.
        Assert.Contains(GameRun.Text(kNoHeartLeft + "/m_textMinute") + ":" + GameRun.Text(kNoHeartLeft + "/m_textSecond"), new[] { "30:00", "29:59" });
        Assert.True(Host.Find(kNoHeartLeft + "/m_buttonBuyItemGo").activeSelf);

        GameRun.Send(kNoHeartLeft, "OnClickBuyHeart");
        // The bought heart brings lives back to 5 and costs gems: 90 are left on both sides.
        Assert.True(GameRun.RunUntil(() => data.LifeInfo.Value == 5, 10f));

        Assert.Equal(90, data.Cash);
        GameServer.UserRecord record = GameRun.Record();
        Assert.Equal(5, record.LifeInfo.Value);
        Assert.Equal(90, record.Cash);
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(29, 4)]
    [InlineData(31, 5)]
    [InlineData(120, 5)]
    public void LivesRefillOneEveryHalfHourUpToTheMaximum(int minutesAgo, int lives)
    {
        EnterGame(true);
        RefreshableInfo life = ClientDataManager.Instance.LifeInfo;

        // Moves the refill clock back, and one step lets the refill run: 29 min is short of 30, so
        // 4 stay; 31 min gives one refill, 5; at 120 min four refills are due, but lives stop at
        // 5.
        life.LastRefreshTime = DateTime.UtcNow.AddMinutes(-minutesAgo);
        Host.Step();

        Assert.Equal(lives, life.Value);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GoingToBackgroundSchedulesTheLivesFullNotification(bool loseLife)
    {
        EnterGame(loseLife);
        // Cleared so that only calls made from the pause below are counted.
        LocalNotification.Calls.Clear();

        GameRun.Send("SystemManager", "OnApplicationPause", true);
        if (loseLife)
        {
            // One life missing: full when it refills.
            var call = Assert.Single(LocalNotification.Calls);
            Assert.Equal(("SendNotification", 1004), (call.Method, call.Id));
            // 30 min = 1800 s, less the seconds already passed since the life was lost.
            Assert.InRange(call.DelaySeconds, 1790, 1800);
            Assert.Equal(GameRun.Localized("message.push.heart.full"), call.Message);
        }
        else
        {
            Assert.Empty(LocalNotification.Calls);
        }

        GameRun.Send("SystemManager", "OnApplicationPause", false);
        // Coming back from the background cancels all scheduled notifications.
        Assert.Equal("CancelAllNotifications", LocalNotification.Calls[LocalNotification.Calls.Count - 1].Method);
    }

    [Fact]
    public void UnlimitedLifeKeepsTheLives()
    {
        string device = GameRun.BootToLoginScreen();
        // Set on the server record before play, so the login that follows reads the unlimited
        // time.
        GameRun.Record().UnlimitedLife = DateTime.UtcNow.AddHours(3);

        EnterGame(true, device);

        // Leaving the stage took no life.
        Assert.Equal(5, ClientDataManager.Instance.LifeInfo.Value);
        Assert.Equal(5, GameRun.Record().LifeInfo.Value);
        Assert.True(GameRun.RunPaced(() => Host.Find("UI Root/Canvas/UICurrency/m_unlimitedImageGo").activeSelf));
        Assert.Equal("02", GameRun.Text("UI Root/Canvas/UICurrency/m_textMinute"));
    }

    [Fact]
    public void UnlimitedLifeBoughtThroughTheNoHeartsPopupRunsThreeHoursOnBothSides()
    {
        EnterGame(true);
        GameRun.Send("UI Root/Canvas/UICurrency", "OnClickLife");
        GameRun.Send(kNoHeartLeft, "OnBuyUnlimitedHeart");
        // The shop opens on the gem tab; the unlimited lives, a stock for gems, are among the packages.
        GameRun.Send("UI Root/CanvasPopUp/UIShopPopup", "OnPackageTabToggled", true);
        GameRun.Send("UI Root/CanvasPopUp/UIShopPopup/m_packageScrollView/m_packageScrollViewContents/Stock96", "BuyPackage");
        GameRun.Send("UI Root/CanvasPopUp/UIMessagePopUp", "OnClickOk");
        ClientDataManager data = ClientDataManager.Instance;
        // 70 gems are left once the package is paid; the wait covers the server's answer.
        Assert.True(GameRun.RunUntil(() => data.Cash == 70, 10f));

        DateTime end = DateTime.UtcNow.AddHours(3);
        // Three hours from now, within a minute for the time the buy took.
        Assert.InRange(data.UnlimitedLife, end.AddMinutes(-1), end);
        Assert.InRange(GameRun.Record().UnlimitedLife, end.AddMinutes(-1), end);
        Assert.Equal(70, GameRun.Record().Cash);
    }

    [Fact]
    public void UnlimitedLifeLetsAPlayerWithNoLivesPlay()
    {
        GameRun.BootToMap(1, record =>
        {
            // No lives, but unlimited life for three hours.
            record.LifeInfo = new RefreshableInfo { Value = 0, LastRefreshTime = DateTime.UtcNow };
            record.UnlimitedLife = DateTime.UtcNow.AddHours(3);
        });
        GameRun.Tap(Host.Find("StageMapPivot/StageMap0/StageIcons/Stage2").transform);

        GameRun.Send("UI Root/CanvasPopUp/UIStagePopUp", "OnClickPlay");

        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame), 30f));
        // Entering play with unlimited life took nothing: still 0.
        Assert.Equal(0, ClientDataManager.Instance.LifeInfo.Value);
    }
}
