using System;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// The pause popup of the game scene (UIGame's exit button opens it). Played in the tutorial stage, where
/// a new device's first login lands.
/// </summary>
public class PauseTests
{
    private const string kPause = "UI Root/CanvasPopUp/UIPausePopUp";

    [Fact]
    public void PauseFreezesTogglesSoundKeptOverARestartResumesAndQuitsToTheMap()
    {
        string device = GameRun.PlayTutorialStage();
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
        Assert.True(GameRun.RunPaced(() => TMonoSingleton<SceneManager>.Instance.CurrentScene == SceneType.kMain));
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain)));

        // Leaving the stage cost a life, on both sides.
        Assert.Equal(4, ClientDataManager.Instance.LifeInfo.Value);
        Assert.Equal(4, GameRun.Record().LifeInfo.Value);

        // The sound toggles are kept on the device for the next start.
        GameRun.BootToLoginScreen(device);
        Assert.Equal(!bgm, TMonoSingleton<SoundManager>.Instance.IsBGMOn());
        Assert.Equal(!fx, TMonoSingleton<SoundManager>.Instance.IsFXOn());
    }

    [Fact]
    public void RetryCostsALifeAndOffersTheStageAgain()
    {
        GameRun.PlayTutorialStage();
        GameRun.Send("UI Root/Canvas/UIGame", "OnClickExit");

        GameRun.Send(kPause, "OnClickRetry");

        GameObject stagePopup = Host.Find("UI Root/CanvasPopUp/UIStagePopUp");
        Assert.True(GameRun.RunPaced(() => stagePopup.activeSelf));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(SceneType.kGame, TMonoSingleton<SceneManager>.Instance.CurrentScene);
        Assert.Equal(4, ClientDataManager.Instance.LifeInfo.Value);
        Assert.Equal(4, GameRun.Record().LifeInfo.Value);
    }

    /// <summary>
    /// Once the first game's tutorial is done, the pause popup's resume, and its retry with the
    /// stage popup's play, leave the board taking taps (the tutorial does not come back).
    /// </summary>
    [Fact]
    public void AfterTheTutorialResumeAndRetryLeaveTheBoardTakingTaps()
    {
        GameRun.PlayTutorialStage();
        GameManager game = GameManager.Instance;
        Action tapSpendsAMove = () =>
        {
            int moves = game.RemainMoves;
            game.m_tileBoard.FindMatchTiles();
            GameRun.Tap(game.m_tileBoard.MatchedList.Find(g => g[0].m_kind == TileKind.normal)[0].m_linkedGameObject.transform);
            Assert.True(GameRun.RunUntil(() => game.RemainMoves == moves - 1, 5f));
            Assert.True(GameRun.RunUntil(() => game.Inputable, 30f));
        };

        GameRun.Send("UI Root/Canvas/UIGame", "OnClickExit");
        GameRun.Send(kPause, "OnClickPlayOn");
        Host.RunSeconds(1f);
        Assert.False(Host.Find("UI Root/CanvasOverUI/UITutorial").activeSelf);
        tapSpendsAMove();

        GameRun.Send("UI Root/Canvas/UIGame", "OnClickExit");
        GameRun.Send(kPause, "OnClickRetry");
        GameObject stagePopup = Host.Find("UI Root/CanvasPopUp/UIStagePopUp");
        Assert.True(GameRun.RunPaced(() => stagePopup.activeSelf));
        GameRun.Send("UI Root/CanvasPopUp/UIStagePopUp", "OnClickPlay");
        GameRun.StartStage(GameState.Playing);
        tapSpendsAMove();
    }

    /// <summary>
    /// A retry whose stage entry the server refuses (it has no life left for the user) shows the stage popup
    /// again after the error's Ok, and its close leaves the stage for the map.
    /// </summary>
    [Fact]
    public void ARefusedRetryShowsTheStagePopupAgainAfterItsError()
    {
        const string stage = "UI Root/CanvasPopUp/UIStagePopUp";
        GameRun.PlayTutorialStage();
        GameRun.Send("UI Root/Canvas/UIGame", "OnClickExit");
        GameRun.Send(kPause, "OnClickRetry");
        GameObject stagePopup = Host.Find(stage);
        Assert.True(GameRun.RunPaced(() => stagePopup.activeSelf));

        GameRun.Record().LifeInfo.Value = 0;
        GameRun.Send(stage, "OnClickPlay");
        GameObject message = Host.Find("UI Root/CanvasPopUp/UIMessagePopUp");
        Assert.True(GameRun.RunUntil(() => message.activeSelf, 10f));
        Host.RunSeconds(1f);
        Assert.False(stagePopup.activeSelf);
        GameRun.Send("UI Root/CanvasPopUp/UIMessagePopUp", "OnClickOk");
        Host.RunSeconds(1f);
        Assert.True(stagePopup.activeSelf);

        GameRun.Send(stage, "OnClickClose");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain)));
    }
}
