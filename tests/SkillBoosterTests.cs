using System;
using System.Collections.Generic;
using System.Linq;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// The character's skill in play and the boosters and starter items, on stages entered from the
/// map by a user whose server record the test sets up first.
/// </summary>
public class SkillBoosterTests
{
    private static GameManager Game
    {
        get { return GameManager.Instance; }
    }

    private static TileBoard Board
    {
        get { return GameManager.Instance.m_tileBoard; }
    }

    #region Helpers

    /// <summary>
    /// The map after stages 1-5 were cleared, with the record set up; the stage popup of a stage opens. Stage 6
    /// is a plain one (clear red tiles, four colours); stage 1 replays its tutorial.
    /// </summary>
    private static void OpenStage(int stage, Action<GameServer.UserRecord> setup)
    {
        GameRun.BootToMap(5, setup);
        StageMapManager.Instance.OpenStagePopup(stage);
        Host.RunSeconds(1f);
    }

    /// <summary>Plays a stage with the user's current character changed to another kind of character.</summary>
    private static void PlayWith(int character, int stage = 6)
    {
        OpenStage(stage, user => user.CharacterInfos.Find(c => c.UID == user.CurrentCharacter).DataID = character);
        Play();
    }

    private static void Play()
    {
        GameRun.Send("UI Root/CanvasPopUp/UIStagePopUp", "OnClickPlay");
        Assert.True(GameRun.RunUntil(() => GameRun.InScene(SceneType.kGame), 30f));
        GameRun.StartStage(GameState.Playing);
        Assert.True(Settle());
    }

    private static void Tap(Tile tile)
    {
        GameRun.Tap(tile.m_linkedGameObject.transform);
    }

    /// <summary>Runs until the turn is over and the falling tiles have landed.</summary>
    private static bool Settle()
    {
        bool done = GameRun.RunUntil(() => Game.Inputable && Game.GameState == GameState.Playing || Game.GameState == GameState.Clear || Game.GameState == GameState.GameOver, 30f);
        Host.RunSeconds(1f);
        return done;
    }

    /// <summary>Arms a booster as its toggle in UIGame's bottom bar does.</summary>
    private static void Arm(IngameItemType item)
    {
        int index = (int)item - 1;
        Host.Find("UI Root/Canvas/UIGame/Bottom/ItemLayOut/ItemToggle" + index).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
    }

    private static int Stock(IngameItemType item)
    {
        return ClientDataManager.Instance.GetUserItemCount(item);
    }

    private static int ServerStock(IngameItemType item)
    {
        ItemInfo info = GameRun.Record().ItemInfos.Find(x => x.ItemID == (int)item);
        return info == null ? 0 : info.Count;
    }

    private static int Count(TileKind kind)
    {
        return Board.m_tiles.Count(t => t != null && t.m_kind == kind);
    }

    #endregion

    #region Skill

    [Fact]
    public void TheSkillChargesByMatchingAndTheSkillButtonFiresIt()
    {
        // Character 1002's skill removes 6 normal tiles once 25 normal tiles of any colour were matched.
        PlayWith(1002);
        Skill skill = ClientDataManager.Instance.GetCurrentCharacter().Skill;
        Assert.IsType<RemoveTile>(skill);
        GameRun.Send("UI Root/Canvas/UIGame", "ActivateSkill");
        Assert.Equal(0f, skill.GetProgress());

        // Groups of the colours the goal (red) doesn't ask for, the biggest first.
        for (int i = 0; i < 15 && skill.GetProgress() < 1f && Game.GameState == GameState.Playing; i++)
        {
            Board.FindMatchTiles();
            List<Tile> group = Board.MatchedList.Where(g => g[0].IsNormalTile()).OrderBy(g => (g[0].m_colorInfo == TileColorInfo.Red ? 100 : 0) - g.Count).First();
            Tap(group[0]);
            Assert.True(Settle());
        }
        Assert.Equal(1f, skill.GetProgress());

        int moves = Game.RemainMoves;
        Tile[] before = Board.m_tiles.ToArray();
        GameRun.Send("UI Root/Canvas/UIGame", "ActivateSkill");
        Assert.True(Settle());

        Assert.Equal(6, before.Count(t => !Board.m_tiles.Contains(t)));
        Assert.Equal(moves, Game.RemainMoves);
        Assert.Equal(0f, skill.GetProgress());
        Assert.All(Board.m_tiles, t => Assert.NotNull(t));
        Assert.Empty(Host.Errors);
    }

    [Theory]
    // 1001 turns 2 normal tiles into bombs; 1003 removes 3 bubbles; 1005 removes 5 obstacles at random, of the
    // tiles, wrappers and underlays (stage 2 holds 3 bubbles and 2 fences).
    [InlineData(1001, 6)]
    [InlineData(1003, 2)]
    [InlineData(1005, 2)]
    public void EachKindOfSkillTakesItsEffect(int character, int stage)
    {
        PlayWith(character, stage);
        Character current = ClientDataManager.Instance.GetCurrentCharacter();
        current.MatchProgress(TileKind.normal, TileColorInfo.Red, 100);
        int bombs = Count(TileKind.special_bomb);
        int moves = Game.RemainMoves;

        GameRun.Send("UI Root/Canvas/UIGame", "ActivateSkill");
        Assert.True(Settle());

        switch (character)
        {
            case 1001:
                Assert.Equal(bombs + 2, Count(TileKind.special_bomb));
                break;
            case 1003:
                Assert.All(Board.m_tileWrappers, w => Assert.True(w == null || w.m_kind != TileKind.UpperlayerWrap));
                break;
            case 1005:
                Assert.All(Board.m_tileWrappers, w => Assert.Null(w));
                break;
        }
        Assert.Equal(moves, Game.RemainMoves);
        Assert.Equal(0f, current.Skill.GetProgress());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AStartSkillAddsMovesAsTheStageStarts()
    {
        // Character 1004: two more moves at the start, always.
        PlayWith(1004);
        Assert.Equal(Game.CurrentStage.MoveLimit + 2, Game.RemainMoves);
        Assert.Equal(Game.RemainMoves.ToString(), GameRun.Text("UI Root/Canvas/UIGame/Top/MoveBack/Text"));
        Assert.Empty(Host.Errors);
    }

    #endregion

    #region Boosters and starter items

    [Fact]
    public void MagicHatPaintsTheTappedTileInTheChosenColour()
    {
        OpenStage(6, null);
        Play();
        int stock = Stock(IngameItemType.magicHat);
        int moves = Game.RemainMoves;
        Tile target = Board.m_tiles.First(t => t.m_kind == TileKind.normal && t.m_colorInfo != TileColorInfo.Purple);

        Arm(IngameItemType.magicHat);
        Tap(target);
        Assert.Equal(GameState.ItemWaiting, Game.GameState);
        // The paint buttons 0..5 give the colours from red; 5 is purple.
        GameRun.Send("UI Root/Canvas/UIGame", "OnClickPaintColor", 5);
        Assert.True(Settle());

        Assert.Equal(TileColorInfo.Purple, target.m_colorInfo);
        Assert.Same(target, Board.GetTileAt(target.m_row, target.m_column));
        Assert.Equal(moves, Game.RemainMoves);
        Assert.Equal(stock - 1, Stock(IngameItemType.magicHat));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RowAndColumnClearsAreUsedFromTheirButtons()
    {
        OpenStage(6, user =>
        {
            foreach (IngameItemType item in new[] { IngameItemType.horizontalClear, IngameItemType.verticalClear })
            {
                user.ItemInfos.RemoveAll(x => x.ItemID == (int)item);
                user.ItemInfos.Add(new ItemInfo { ItemID = (int)item, Count = 1 });
            }
        });
        Play();
        int moves = Game.RemainMoves;

        // The item bar's buttons arm the booster; a tap on a tile clears its row or column.
        foreach (string line in new[] { "Horizontal", "Vertical" })
        {
            List<Tile> tiles = line == "Horizontal" ? Board.GetHorizontalTiles(3) : Board.GetVerticalTiles(3);
            GameRun.Send("UI Root/Canvas/UIGame/Bottom/ItemLayOut/" + line + "ClearButton", "UseIngameItem" + line + "Clear");
            Tap(Board.GetTileAt(3, 3));
            Assert.True(Settle());
            Assert.All(tiles, t => Assert.DoesNotContain(t, Board.m_tiles));
        }
        Assert.Equal(0, Stock(IngameItemType.horizontalClear));
        Assert.Equal(0, Stock(IngameItemType.verticalClear));
        Assert.Equal(moves, Game.RemainMoves);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MirrorBallShufflesTheBoard()
    {
        OpenStage(6, null);
        Play();
        int stock = Stock(IngameItemType.mirrorBall);
        Tile[] before = Board.m_tiles.ToArray();

        Arm(IngameItemType.mirrorBall);
        Tap(Board.GetTileAt(3, 3));
        Assert.True(Settle());

        Assert.True(new HashSet<Tile>(before).SetEquals(Board.m_tiles));
        Assert.Contains(Enumerable.Range(0, before.Length), i => Board.m_tiles[i] != before[i]);
        Assert.Equal(stock - 1, Stock(IngameItemType.mirrorBall));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void StarterItemsPickedInTheStagePopupAreOnTheBoardAtTheStart()
    {
        OpenStage(6, null);
        for (int i = 0; i < 3; i++)
        {
            Host.Find("UI Root/CanvasPopUp/UIStagePopUp/BoostItem/BoostItem" + i).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        }
        Play();

        Assert.Equal(1, Count(TileKind.special_horizontal) + Count(TileKind.special_vertical));
        Assert.Equal(1, Count(TileKind.special_bomb));
        Assert.Equal(1, Count(TileKind.special_colorcube));
        foreach (IngameItemType item in new[] { IngameItemType.startMissile, IngameItemType.startBomb, IngameItemType.startColorCube })
        {
            Assert.Equal(0, Stock(item));
            Assert.Equal(0, ServerStock(item));
        }
        Assert.Empty(Host.Errors);
    }

    /// <summary>A booster used from its toggle takes the item bar's dim down, so Back then pauses.</summary>
    [Fact]
    public void AUsedBoosterLeavesNoDimAndBackThenPauses()
    {
        OpenStage(6, null);
        Play();
        GameObject dim = Host.Find("UI Root/Canvas/UIGame/Bottom/ItemLayOut/ItemDisablePanel");
        int stock = Stock(IngameItemType.hammer);

        // Back with a booster chosen cancels the choice and keeps the stock.
        Arm(IngameItemType.hammer);
        Host.Key(KeyCode.Escape, false);
        Host.RunFrames(2);
        Assert.False(dim.activeSelf);
        Assert.Equal(GameState.Playing, Game.GameState);
        Assert.Equal(stock, Stock(IngameItemType.hammer));
        Assert.False(Host.Find("UI Root/CanvasPopUp/UIPausePopUp").activeSelf);

        Arm(IngameItemType.hammer);
        Assert.True(dim.activeSelf);
        Tap(Board.m_tiles.First(t => t.m_kind == TileKind.normal));
        Assert.True(Settle());

        Assert.False(dim.activeSelf);
        Host.Key(KeyCode.Escape, false);
        Host.RunFrames(2);
        Assert.True(Host.Find("UI Root/CanvasPopUp/UIPausePopUp").activeSelf);
    }

    [Fact]
    public void ABoosterOutOfStockIsBoughtFromItsToggle()
    {
        OpenStage(6, user => user.ItemInfos.Find(x => x.ItemID == (int)IngameItemType.cupid).Count = 0);
        Play();
        int gold = ClientDataManager.Instance.Gold, cash = ClientDataManager.Instance.Cash;

        Arm(IngameItemType.cupid);
        GameObject popUp = Host.Find("UI Root/CanvasPopUp/UIBuyItemPopUp");
        Assert.True(popUp.activeInHierarchy);
        Assert.NotEqual(GameState.UseItem, Game.GameState);
        GameRun.Send("UI Root/CanvasPopUp/UIBuyItemPopUp", "OnClickBuytem", 1);
        // The buy goes through the server; its success message opens.
        GameObject message = Host.Find("UI Root/CanvasPopUp/UIMessagePopUp");
        Assert.True(GameRun.RunUntil(() => message.activeInHierarchy, 10f));

        Assert.Equal(1, Stock(IngameItemType.cupid));
        Assert.Equal(1, ServerStock(IngameItemType.cupid));
        Assert.True(ClientDataManager.Instance.Gold + ClientDataManager.Instance.Cash < gold + cash);
        Assert.Equal(ClientDataManager.Instance.Gold, GameRun.Record().Gold);
        Assert.Equal(ClientDataManager.Instance.Cash, GameRun.Record().Cash);
        Assert.Equal("1", GameRun.Text("UI Root/Canvas/UIGame/Bottom/ItemLayOut/ItemToggle2/Background/Label"));
        Assert.Empty(Host.Errors);
    }

    #endregion
}
