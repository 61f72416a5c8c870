using System;
using System.Collections.Generic;
using System.Linq;
using BPProtocol;
using PelbeLor.Library;
using ProtoBufClientData;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a stage: the first login's tutorial stage (stage 1: clear 10 red in 20 moves) or a
/// stage entered from the map, played by taps at screen coordinates through TouchManager.
/// </summary>
public class PlayTests
{
    private static GameManager Game
    {
        get { return GameManager.Instance; }
    }

    #region Helpers

    /// <summary>Boot with stages up to stage-1 cleared, log in to the map, open the stage popup, play.</summary>
    private static void PlayStageFromMap(int stage)
    {
        GameRun.BootToMap(stage - 1);
        StageMapManager.Instance.OpenStagePopup(stage);
        GameRun.Send("UI Root/CanvasPopUp/UIStagePopUp", "OnClickPlay");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame)));
        GameRun.StartStage(GameState.Playing);
        Assert.True(Settle());
    }

    /// <summary>A touch on the tile's view, at its screen position.</summary>
    private static void Tap(int row, int column)
    {
        GameRun.Tap(Game.m_tileBoard.GetTileAt(row, column).m_linkedGameObject.transform);
    }

    /// <summary>Runs until the turn is over and the falling tiles have landed.</summary>
    private static bool Settle()
    {
        bool done = GameRun.RunUntil(() => Game.Inputable && Game.GameState == GameState.Playing || Game.GameState == GameState.Clear || Game.GameState == GameState.GameOver, 30f);
        Host.RunSeconds(1f);
        return done;
    }

    private static List<Tile> Groups(Func<List<Tile>, bool> wanted, Func<List<Tile>, int> order)
    {
        Game.m_tileBoard.FindMatchTiles();
        return Game.m_tileBoard.MatchedList.Where(g => g[0].m_kind == TileKind.normal && wanted(g)).OrderBy(order).FirstOrDefault();
    }

    private static int RedGoal
    {
        get { return Game.m_clearConditionChecker.m_clearCondition.m_clearConditionDictionary[ClearCondition.GetKey((int)TileKind.normal, (int)TileColorInfo.Red)]; }
    }

    /// <summary>
    /// Plays without reaching the goal: always the smallest group of a colour the goal doesn't ask for.
    /// </summary>
    private static void PlayUntilOutOfMoves(TileColorInfo goalColor)
    {
        for (int i = 0; i < 60 && Game.GameState == GameState.Playing; i++)
        {
            Game.m_tileBoard.FindMatchTiles();
            List<Tile> group = Game.m_tileBoard.MatchedList
                .Where(g => g[0].m_kind == TileKind.normal && g[0].m_colorInfo != goalColor && g.Count(t => Game.m_tileBoard.GetTileWrapperAt(t.m_row, t.m_column) == null) >= 2)
                .OrderBy(g => g.Count)
                .FirstOrDefault();
            Assert.True(group != null, "no group at " + Game.RemainMoves + " moves: " + string.Join(" ", Game.m_tileBoard.MatchedList.Select(g => g[0].m_kind + ":" + g[0].m_colorInfo + "x" + g.Count)));
            Tile free = group.First(t => Game.m_tileBoard.GetTileWrapperAt(t.m_row, t.m_column) == null);
            Tap(free.m_row, free.m_column);
            Settle();
        }
        Assert.Equal(GameState.GameOver, Game.GameState);
    }

    #endregion

    #region Jobs

    [Fact]
    public void TapOnAGroupClearsItRefillsTheBoardAndUpdatesMovesGoalAndScore()
    {
        // The board's colours are random: a new device until it holds a red group that leaves the goal open.
        List<Tile> group;
        do
        {
            GameRun.PlayTutorialStage();
            group = Groups(g => g[0].m_colorInfo == TileColorInfo.Red && g.Count < RedGoal, g => -g.Count);
        }
        while (group == null);
        int moves = Game.RemainMoves;
        int goal = RedGoal;

        Tap(group[0].m_row, group[0].m_column);
        Assert.True(Settle());

        Assert.Equal(moves - 1, Game.RemainMoves);
        Assert.Equal(Game.RemainMoves.ToString(), GameRun.Text("UI Root/Canvas/UIGame/Top/MoveBack/Text"));
        Assert.Equal(goal - group.Count, RedGoal);
        Assert.Equal(RedGoal.ToString(), GameRun.Text("UI Root/Canvas/UIGame/Top/GoalBack/Item0/ItemNum"));
        Assert.True(Game.CurrentScore > 0);
        Assert.Equal(string.Format("{0:N0}", Game.CurrentScore), GameRun.Text("UI Root/Canvas/UIGame/Top/ScoreLayout/Score"));
        // The group is gone and the board is full again.
        Assert.All(group, t => Assert.NotSame(t, Game.m_tileBoard.GetTileAt(t.m_row, t.m_column)));
        Assert.All(Game.m_tileBoard.m_tiles, t => Assert.NotNull(t));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SpecialsFireAndTwoTouchingSpecialsCombine()
    {
        // Stage 2 holds a bomb next to a horizontal missile (row 4) and a vertical missile at (2, 5).
        PlayStageFromMap(2);
        Assert.Equal(2, StageManager.Instance.CurrentStageNum);

        Tile vertical = Game.m_tileBoard.GetTileAt(2, 5);
        Tile bomb = Game.m_tileBoard.GetTileAt(4, 3);
        Tile horizontal = Game.m_tileBoard.GetTileAt(4, 4);
        Assert.Equal(TileKind.special_vertical, vertical.m_kind);
        Tap(2, 5);
        Assert.True(Settle());
        Assert.DoesNotContain(vertical, Game.m_tileBoard.m_tiles);

        int moves = Game.RemainMoves;
        Tile[] before = (Tile[])Game.m_tileBoard.m_tiles.Clone();
        TileWrapper[] wrapped = (TileWrapper[])Game.m_tileBoard.m_tileWrappers.Clone();
        Tap(4, 3);
        Assert.True(Settle());
        Assert.DoesNotContain(bomb, Game.m_tileBoard.m_tiles);
        Assert.DoesNotContain(horizontal, Game.m_tileBoard.m_tiles);
        Assert.Equal(moves - 1, Game.RemainMoves);
        // A bomb with a missile clears three rows and three columns through the tapped tile.
        TileBoard board = Game.m_tileBoard;
        for (int i = 0; i < before.Length; i++)
        {
            int row = i / board.Columns, column = i % board.Columns;
            if ((Math.Abs(row - 4) <= 1 || Math.Abs(column - 3) <= 1) && wrapped[i] == null)
            {
                Assert.NotSame(before[i], board.m_tiles[i]);
            }
        }
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void StageClearReportsTheScoreAndSavesBestScoreAndStars()
    {
        GameRun.PlayTutorialStage();
        for (int i = 0; i < 20 && Game.GameState == GameState.Playing; i++)
        {
            List<Tile> group = Groups(g => true, g => (g[0].m_colorInfo == TileColorInfo.Red ? 0 : 100) - g.Count);
            Tap(group[0].m_row, group[0].m_column);
            Settle();
        }
        Assert.Equal(GameState.Clear, Game.GameState);

        // Leftover moves turn into specials that fire, then the clear is reported and the result shows.
        GameObject result = Host.Find("UI Root/CanvasPopUp/UIResultPopUp");
        Assert.True(GameRun.RunUntil(() => result.activeInHierarchy, 120f) || GameRun.RunPaced(() => result.activeInHierarchy));
        Assert.Equal(0, Game.RemainMoves);
        Assert.True(result.transform.Find("Clear").gameObject.activeSelf);
        Assert.Equal(string.Format("{0:N0}", Game.CurrentScore), GameRun.Text("UI Root/CanvasPopUp/UIResultPopUp/Score"));
        int stars = Game.CurrentStarRate;
        Assert.InRange(stars, 1, 3);
        Assert.True(result.transform.Find("StarBack/Star" + (stars - 1)).gameObject.activeSelf);
        // The clear goes to analytics with its star label.
        Assert.Equal(new[] { "Bronze", "Silver", "Gold" }[stars - 1], GoogleAnalyticsV4.SentEvents.Last(e => e.GetEventAction() == "clear").GetEventLabel());

        Assert.Equal(Game.CurrentScore, ClientDataManager.Instance.GetBestScore(PlayType.StageTypeNormal, 1));
        GameServer.UserRecord user = GameRun.Record();
        Assert.Equal(1, user.LastClearStage);
        Assert.Equal(Game.CurrentScore, user.StageClearInfos.Single(x => x.Stage == 1).Score);
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void OutOfMovesBuysFiveMovesWithGemsOrCostsALife(bool buy)
    {
        // Stage 4 asks for yellow tiles and holds a yellow time bomb that goes off after 15 moves: other colours only.
        PlayStageFromMap(4);
        int cash = ClientDataManager.Instance.Cash;
        int lives = ClientDataManager.Instance.LifeInfo.Value;
        PlayUntilOutOfMoves(TileColorInfo.Yellow);

        GameObject addMove = Host.Find("UI Root/CanvasPopUp/UIAddMovePopUp");
        Assert.True(GameRun.RunPaced(() => addMove.activeInHierarchy));
        int price = int.Parse(GameRun.Text("UI Root/CanvasPopUp/UIAddMovePopUp/AddMoveButton/TextCount"));
        if (buy)
        {
            GameRun.Send("UI Root/CanvasPopUp/UIAddMovePopUp", "OnAddMoveClick");
            Assert.True(GameRun.RunPaced(() => Game.GameState == GameState.Playing && Game.Inputable));
            Assert.True(Game.RemainMoves >= 5);
            Assert.Equal(cash - price, ClientDataManager.Instance.Cash);
            Assert.Equal(cash - price, GameRun.Record().Cash);
            Assert.Equal(lives, GameRun.Record().LifeInfo.Value);
        }
        else
        {
            GameRun.Send("UI Root/CanvasPopUp/UIAddMovePopUp", "Close");
            GameObject result = Host.Find("UI Root/CanvasPopUp/UIResultPopUp");
            Assert.True(GameRun.RunPaced(() => result.activeInHierarchy));
            Assert.True(result.transform.Find("Fail").gameObject.activeSelf);
            Assert.Equal(lives - 1, ClientDataManager.Instance.LifeInfo.Value);
            Assert.Equal(lives - 1, GameRun.Record().LifeInfo.Value);
            Assert.Equal(cash, GameRun.Record().Cash);
            Assert.Equal(3, GameRun.Record().LastClearStage);
        }
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ATapOutsideTheTutorialsSpotlightSpendsNothing()
    {
        GameRun.BootToGame();
        GameRun.StartStage(GameState.Tutorial);
        Host.RunSeconds(4f);
        int moves = Game.RemainMoves;
        // A group the tutorial did not lift to its layer.
        List<Tile> group = Groups(g => g.All(t => t.m_linkedGameObject.layer != TutorialMananger.KtutorialLayerNumber), g => -g.Count);

        Tap(group[0].m_row, group[0].m_column);
        Host.RunSeconds(1f);

        Assert.Equal(moves, Game.RemainMoves);
        Assert.Same(group[0], Game.m_tileBoard.GetTileAt(group[0].m_row, group[0].m_column));
        Assert.Equal(GameState.Tutorial, Game.GameState);
    }

    [Fact]
    public void AStageOpenedAgainFromTheMapTakesTaps()
    {
        PlayStageFromMap(2);
        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kMain);
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kMain)));
        StageMapManager.Instance.OpenStagePopup(2);
        GameRun.Send("UI Root/CanvasPopUp/UIStagePopUp", "OnClickPlay");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame)));
        GameRun.StartStage(GameState.Playing);
        Assert.True(Settle());
        int moves = Game.RemainMoves;
        List<Tile> group = Groups(g => true, g => -g.Count);

        Tap(group[0].m_row, group[0].m_column);
        Assert.True(Settle());

        Assert.Equal(moves - 1, Game.RemainMoves);
    }

    [Fact]
    public void HammerBoosterBreaksTheTappedTileAndTakesOneFromStock()
    {
        GameRun.PlayTutorialStage();
        int stock = ClientDataManager.Instance.GetUserItemCount(IngameItemType.hammer);
        int moves = Game.RemainMoves;
        Tile target = Game.m_tileBoard.GetTileAt(3, 3);

        // The hammer toggle (the first of UIGame's booster toggles) arms the hammer; the next tap uses it.
        Host.Find("UI Root/Canvas/UIGame/Bottom/ItemLayOut/ItemToggle0").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.Equal(GameState.UseItem, Game.GameState);
        Tap(3, 3);
        Assert.True(Settle());

        Assert.NotSame(target, Game.m_tileBoard.GetTileAt(3, 3));
        Assert.Equal(moves, Game.RemainMoves);
        Assert.Equal(stock - 1, ClientDataManager.Instance.GetUserItemCount(IngameItemType.hammer));
        Assert.Equal((stock - 1).ToString(), GameRun.Text("UI Root/Canvas/UIGame/Bottom/ItemLayOut/ItemToggle0/Background/Label"));
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// A stage entry the server refuses (stage 5, not open yet) shows the stage popup's error; after
    /// its OK the map takes taps again: a stage icon opens its popup.
    /// </summary>
    [Fact]
    public void ARefusedStageEntryLeavesTheMapTakingTapsAfterItsError()
    {
        const string stage = "UI Root/CanvasPopUp/UIStagePopUp";
        GameRun.BootToMap(1);
        StageMapManager.Instance.OpenStagePopup(5);
        GameRun.Send(stage, "OnClickPlay");
        GameObject message = Host.Find("UI Root/CanvasPopUp/UIMessagePopUp");
        Assert.True(GameRun.RunUntil(() => message.activeSelf, 10f));

        GameRun.Send("UI Root/CanvasPopUp/UIMessagePopUp", "OnClickOk");
        Host.RunSeconds(1f);
        Assert.False(Host.Find("UI Root/CanvasPopUp/PopUpTouchDisableBackground").activeSelf);
        GameRun.Tap(Host.Find("StageMapPivot/StageMap0/StageIcons/Stage2").transform);

        Assert.True(Host.Find(stage).activeSelf);
        Assert.Equal("Level 2", GameRun.Text(stage + "/m_textStageLevel"));
        Assert.True(GameRun.InScene(SceneType.kMain));
    }

    /// <summary>
    /// The first clear of stage 1 shows the clear tutorial over the result; the next clear of stage 1
    /// (the result's Retry, then Play) does not.
    /// </summary>
    [Fact]
    public void TheFirstClearOfStageOneShowsTheClearTutorialOnce()
    {
        GameRun.PlayTutorialStage();
        GameObject tutorial = Host.Find("UI Root/CanvasOverUI/UITutorial");
        GameObject result = Host.Find("UI Root/CanvasPopUp/UIResultPopUp");
        // The goals are taken as met and one move is left: the next group played clears the stage.
        Action clear = () =>
        {
            Game.m_clearConditionChecker.m_clearCondition.m_clearConditionDictionary.Clear();
            Game.m_clearConditionChecker.m_remainMoves = 1;
            List<Tile> group = Groups(g => true, g => -g.Count);
            Tap(group[0].m_row, group[0].m_column);
            Assert.True(GameRun.RunPaced(() => result.activeInHierarchy, 30f));
        };

        clear();
        Assert.True(GameRun.RunPaced(() => tutorial.activeSelf, 2f));
        Assert.Equal(GameRun.Localized("tutorial.description.3"), GameRun.Text("UI Root/CanvasOverUI/UITutorial/TextPanel/PanelBack/BgGroup/Text"));
        Assert.True(GameRun.RunPaced(() => !tutorial.activeSelf, 5f));

        GameRun.Send("UI Root/CanvasPopUp/UIResultPopUp", "OnClickRetry");
        Assert.True(GameRun.RunPaced(() => Host.Find("UI Root/CanvasPopUp/UIStagePopUp").activeSelf));
        GameRun.Send("UI Root/CanvasPopUp/UIStagePopUp", "OnClickPlay");
        GameRun.StartStage(GameState.Playing);
        clear();
        Assert.False(GameRun.RunPaced(() => tutorial.activeSelf, 2f));
    }

    #endregion
}
