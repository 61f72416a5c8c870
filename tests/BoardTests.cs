using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The board rules the play jobs rest on, on a TileBoard built from a stage written here, on a fresh
/// engine with no game running (no spawn checker, no portal manager).
/// </summary>
public class BoardTests
{
    #region Helpers

    /// <summary>
    /// A board from rows of cells: R O Y G B P a normal tile of that colour, '#' a hole, 'X' a heavy obstacle,
    /// 'F' a red tile under a fence; new tiles are drawn from the spawn colours.
    /// </summary>
    private static TileBoard Board(string[] layout, params TileColorInfo[] spawn)
    {
        Host.Reset(null, null, GameRun.NewDevice());
        int rows = layout.Length, columns = layout[0].Length, cells = rows * columns;
        ProtoBufClientData.StageSpec data = new ProtoBufClientData.StageSpec
        {
            Row = rows, Column = columns, MoveLimit = 10,
            TileKindPreset = new byte[cells], TileColorPreset = new byte[cells], TileCountPreset = new byte[cells],
            TileWrapperPreset = new byte[cells], TileWrapperCountPreset = new byte[cells],
            TileUnderlayPreset = new byte[cells], TileUnderlayCountPreset = new byte[cells],
        };
        foreach (TileColorInfo color in spawn.Length > 0 ? spawn : new[] { TileColorInfo.Blue })
        {
            data.SpawnableTileInfos.Add(new ProtoBufClientData.TileInfo((int)TileKind.normal, (int)color, 0, 10));
        }
        for (int i = 0; i < cells; i++)
        {
            char cell = layout[i / columns][i % columns];
            TileKind kind = cell == '#' ? TileKind.none : cell == 'X' ? TileKind.SinglelayeredHeavyObject : TileKind.normal;
            data.TileKindPreset[i] = (byte)kind;
            data.TileColorPreset[i] = (byte)(kind == TileKind.normal ? Color(cell == 'F' ? 'R' : cell) : TileColorInfo.none);
            data.TileWrapperPreset[i] = (byte)(cell == 'F' ? TileKind.Fence : TileKind.none);
        }
        StageSpec spec = new StageSpec(data);
        spec.Initialize();
        TileBoard board = new TileBoard(rows, columns);
        board.Initialize(spec);
        return board;
    }

    private static TileColorInfo Color(char cell)
    {
        return (TileColorInfo)("..ROYGBP".IndexOf(cell));
    }

    private static string Groups(TileBoard board)
    {
        return string.Join(" ", board.MatchedList.Select(g => g[0].m_colorInfo.ToString()[0] + "" + g.Count).OrderBy(g => g));
    }

    #endregion

    [Theory]
    // Connected by sides only, two or more of one colour; a move needs two tiles free of fences.
    [InlineData(new[] { "RRB", "BRG", "GBR" }, "R3", true)]
    [InlineData(new[] { "RGR", "GRG", "RGR" }, "", false)]
    // A hole and an obstacle cut a line of one colour.
    [InlineData(new[] { "R#R", "GBG" }, "", false)]
    [InlineData(new[] { "RXR", "GBG" }, "", false)]
    // A fenced tile joins the group but carries it no further, and is no free tile for a move.
    [InlineData(new[] { "RFR", "GBG" }, "R2 R2", false)]
    [InlineData(new[] { "RRFR", "GBGB" }, "R2 R3", true)]
    public void GroupsAreConnectedSameColourTilesOfTwoOrMore(string[] layout, string groups, bool hasMove)
    {
        TileBoard board = Board(layout);
        Assert.Equal(hasMove, board.FindMatchTiles());
        Assert.Equal(groups, Groups(board));
    }

    [Fact]
    public void TilesFallIntoEmptyCellsAndTheTopsAreRefilled()
    {
        TileBoard board = Board(new[] { "RG", "GX", "R#", "BR", "GB" }, TileColorInfo.Yellow);
        Tile top = board.GetTileAt(0, 0), second = board.GetTileAt(1, 0), bottom = board.GetTileAt(4, 0), belowObstacle = board.GetTileAt(3, 1);
        board.RemoveTiles(new List<Tile> { board.GetTileAt(2, 0), board.GetTileAt(3, 0), board.GetTileAt(4, 1) });

        board.FillEmptyPlace();
        // Column 0 falls in order. In column 1 the tile under the obstacle falls; the cell it leaves is cut
        // off from the top by the obstacle (and the hole), so it takes the tile diagonally above it.
        Assert.Same(bottom, board.GetTileAt(4, 0));
        Assert.Same(second, board.GetTileAt(3, 0));
        Assert.Same(belowObstacle, board.GetTileAt(4, 1));
        Assert.Same(top, board.GetTileAt(3, 1));
        Assert.Equal(TileKind.SinglelayeredHeavyObject, board.GetTileAt(1, 1).m_kind);
        Assert.All(board.m_tiles.Where(t => t != null), t => Assert.Same(t, board.GetTileAt(t.m_row, t.m_column)));

        List<Tile> spawned = board.SpawnNewTiles();
        Assert.Equal(new[] { "0,0", "1,0", "2,0" }, spawned.Select(t => t.m_row + "," + t.m_column).OrderBy(s => s));
        Assert.All(spawned, t => Assert.Equal(TileColorInfo.Yellow, t.m_colorInfo));
        for (int i = 0; i < board.m_tiles.Length; i++)
        {
            Assert.Equal(board.IsValidTileLocation(i / 2, i % 2), board.m_tiles[i] != null);
        }
    }

    [Theory]
    [InlineData(5, TileKind.special_horizontal)]
    [InlineData(6, TileKind.special_horizontal)]
    [InlineData(7, TileKind.special_bomb)]
    [InlineData(8, TileKind.special_bomb)]
    [InlineData(9, TileKind.special_colorcube)]
    [InlineData(20, TileKind.special_colorcube)]
    public void BigGroupsMakeAMissileABombOrAColourCube(int matched, TileKind made)
    {
        TileBoard board = Board(new[] { "GRB" });
        Tile tapped = board.GetTileAt(0, 1);
        Tile item = board.CreateItem(tapped, matched);

        Assert.Same(item, board.GetTileAt(0, 1));
        if (made == TileKind.special_horizontal)
        {
            Assert.Contains(item.m_kind, new[] { TileKind.special_horizontal, TileKind.special_vertical });
        }
        else
        {
            Assert.Equal(made, item.m_kind);
        }
        // A cube takes the colour of the group that made it.
        Assert.Equal(made == TileKind.special_colorcube ? TileColorInfo.Red : TileColorInfo.none, item.m_colorInfo);
    }

    [Theory]
    [InlineData("superbomb", 25)]
    [InlineData("bombmissile", 33)]
    [InlineData("crossmissile", 13)]
    [InlineData("supercube", 49)]
    public void CombinedSpecialsClearTheirArea(string combo, int cleared)
    {
        TileBoard board = Board(new[] { "RGBRGBR", "GBRGBRG", "BRGBRGB", "RGBRGBR", "GBRGBRG", "BRGBRGB", "RGBRGBR" });
        Tile tapped = board.CreateTile(TileKind.special_bomb, TileColorInfo.none, 0, 3, 3);
        List<Tile> hit = new List<Tile>();
        switch (combo)
        {
            case "superbomb": board.UseSuperBomb(tapped, ref hit, 1); break;
            case "bombmissile": board.UseBombMissile(tapped, ref hit, 1); break;
            case "crossmissile": board.UseCrossMissile(tapped, ref hit, 1); break;
            case "supercube": board.UseSuperCube(tapped, ref hit, 1); break;
        }

        Assert.Equal(cleared, hit.Distinct().Count());
        Assert.All(hit.Where(t => t != tapped), t => Assert.True(t.waitForDestroy));
    }

    [Fact]
    public void ASpecialHitByAnotherFiresInTheNextWave()
    {
        TileBoard board = Board(new[] { "RGBRG", "GBRGB", "BRGBR", "RGBRG", "GBRGB" });
        Tile missile = board.CreateTile(TileKind.special_horizontal, TileColorInfo.none, 0, 2, 0);
        Tile bomb = board.CreateTile(TileKind.special_bomb, TileColorInfo.none, 0, 2, 3);
        List<Tile> hit = new List<Tile>();

        board.UseSpecialMissile(missile, ref hit, 1);

        // The row, then the bomb's 3x3 in wave 2.
        Assert.Equal(5 + 6, hit.Count);
        Assert.True(bomb.touchedByOtherItem);
        Assert.Equal(2, board.GetTileAt(1, 4).destroySequence);
        Assert.Equal(1, board.GetTileAt(2, 1).destroySequence);
        Assert.False(board.GetTileAt(0, 3).waitForDestroy);
    }

    [Theory]
    // A normal tile lowers its colour's goal; a line missile counts as etc_missile; a colour changer also
    // counts for the normal goal of its colour; a coloured obstacle counts for its kind's any-colour goal;
    // a goal at 0 stays there.
    [InlineData(TileKind.normal, TileColorInfo.Red, TileKind.normal, TileColorInfo.Red, 2, 1)]
    [InlineData(TileKind.special_vertical, TileColorInfo.none, TileKind.etc_missile, TileColorInfo.none, 2, 1)]
    [InlineData(TileKind.normal_colorchanger, TileColorInfo.Blue, TileKind.normal, TileColorInfo.Blue, 2, 1)]
    [InlineData(TileKind.SinglelayeredHeavyObject, TileColorInfo.Green, TileKind.SinglelayeredHeavyObject, TileColorInfo.nonColor, 2, 1)]
    [InlineData(TileKind.normal, TileColorInfo.Red, TileKind.normal, TileColorInfo.Red, 0, 0)]
    [InlineData(TileKind.normal, TileColorInfo.Blue, TileKind.normal, TileColorInfo.Red, 2, 2)]
    public void MatchedTilesLowerTheGoalsTheyCountFor(TileKind kind, TileColorInfo color, TileKind goalKind, TileColorInfo goalColor, int goal, int left)
    {
        Host.Reset(null, null, GameRun.NewDevice());
        ProtoBufClientData.ClearCondition condition = new ProtoBufClientData.ClearCondition();
        int key = ProtoBufClientData.ClearCondition.GetKey((int)goalKind, (int)goalColor);
        condition.m_clearConditionDictionary[key] = goal;
        ClearConditionChecker checker = new ClearConditionChecker();
        checker.Initialize(5, condition);

        checker.AddMatchedTileResult(new List<Tile> { new Tile(kind, color, 0, 0, 0) });

        Assert.Equal(left, checker.m_clearCondition.m_clearConditionDictionary[key]);
        Assert.Equal(goal, condition.m_clearConditionDictionary[key]);
        Assert.Equal(left == 0, checker.IsCleared());
    }

    [Fact]
    public void ShuffleDealsTheSameTilesUntilAMoveExistsAndLeavesFencedTilesInPlace()
    {
        TileBoard board = Board(new[] { "RGRG", "GRGR", "RGFG", "GRGR" });
        Tile fenced = board.GetTileAt(2, 2);
        Tile[] before = board.m_tiles.ToArray();
        Assert.False(board.FindMatchTiles());

        for (int i = 0; i < 50 && board.FindMatchTiles() == false; i++)
        {
            board.Shuffle();
        }

        Assert.True(board.FindMatchTiles());
        Assert.True(new HashSet<Tile>(before).SetEquals(board.m_tiles));
        Assert.Same(fenced, board.GetTileAt(2, 2));
        Assert.All(board.m_tiles, t => Assert.Same(t, board.GetTileAt(t.m_row, t.m_column)));
    }
}
