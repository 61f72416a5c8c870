using System;
using System.Diagnostics;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 11: the pause popup of the game scene (UIGame's exit button opens it). Played in the tutorial stage, where
/// a new device's first login lands.
/// </summary>
public class PauseTests
{
    private const string kPause = "UI Root/CanvasPopUp/UIPausePopUp";

    /// <summary>Runs frames no faster than the wall clock (the code times some waits by DateTime) until the condition holds.</summary>
    private static bool RunPaced(Func<bool> condition, float seconds = 5f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
        {
            System.Threading.Thread.Sleep(15);
            Host.Step();
        }
        return condition();
    }

    /// <summary>First login, the start goal popup tapped away, the tutorial's tile tapped: the stage is in play.</summary>
    private static GameManager EnterPlay()
    {
        GameRun.BootToLoginScreen();
        GameRun.Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame)));
        GameObject goal = Host.Find("UI Root/CanvasPopUp/UIStartGoalPopUp");
        Assert.True(RunPaced(() => goal.activeInHierarchy));
        GameRun.Send("UI Root/CanvasPopUp/UIStartGoalPopUp", "OnClickScreen");
        GameManager game = GameManager.Instance;
        Assert.True(RunPaced(() => game.GameState == GameState.Tutorial));
        Host.RunSeconds(4f);
        Tile tile = game.m_tileBoard.GetTileAt(0, 0);
        Vector3 screen = Camera.main.WorldToScreenPoint(tile.m_linkedGameObject.transform.position);
        Host.Tap(screen.x, screen.y);
        Assert.True(RunPaced(() => game.GameState == GameState.Playing && game.Inputable));
        return game;
    }

    [Fact]
    public void PauseFreezesTogglesSoundResumesAndQuitsToTheMap()
    {
        EnterPlay();
        SoundManager sound = TMonoSingleton<SoundManager>.Instance;
        bool bgm = sound.IsBGMOn();
        bool fx = sound.IsFXOn();

        GameRun.Send("UI Root/Canvas/UIGame", "OnClickExit");
        Assert.True(Host.Find(kPause).activeSelf);
        Assert.Equal(0f, Time.timeScale);

        GameRun.Send(kPause, "OnClickBGM");
        GameRun.Send(kPause, "OnClickFX");
        Assert.Equal(!bgm, sound.IsBGMOn());
        Assert.Equal(!fx, sound.IsFXOn());
        Assert.Equal(!bgm, Host.Find(kPause + "/BGM/On").activeSelf);
        Assert.Equal(bgm, Host.Find(kPause + "/BGM/Off").activeSelf);
        Assert.Equal(!fx, Host.Find(kPause + "/SOUND/On").activeSelf);

        GameRun.Send(kPause, "OnClickPlayOn");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(GameState.Playing, GameManager.Instance.GameState);

        GameRun.Send("UI Root/Canvas/UIGame", "OnClickExit");
        GameRun.Send(kPause, "OnClickQuit");
        // The code waits two seconds of the clock before it changes the scene.
        Assert.True(RunPaced(() => TMonoSingleton<SceneManager>.Instance.CurrentScene == SceneType.kMain));
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain)));

        // Leaving the stage cost a life, on both sides.
        Assert.Equal(4, ClientDataManager.Instance.LifeInfo.Value);
        Assert.Equal(4, GameRun.Server.UserByUid(ClientDataManager.Instance.UserUID).LifeInfo.Value);
    }

    [Fact]
    public void RetryCostsALifeAndOffersTheStageAgain()
    {
        EnterPlay();
        GameRun.Send("UI Root/Canvas/UIGame", "OnClickExit");

        GameRun.Send(kPause, "OnClickRetry");

        GameObject stagePopup = Host.Find("UI Root/CanvasPopUp/UIStagePopUp");
        Assert.True(RunPaced(() => stagePopup.activeSelf));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(SceneType.kGame, TMonoSingleton<SceneManager>.Instance.CurrentScene);
        Assert.Equal(4, ClientDataManager.Instance.LifeInfo.Value);
        Assert.Equal(4, GameRun.Server.UserByUid(ClientDataManager.Instance.UserUID).LifeInfo.Value);
    }
}
