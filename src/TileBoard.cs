using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// The board model: the tiles, the wrappers over the cells and the underlays under them, each in a
/// flat array indexed row * Columns + column. Row 0 is the top; tiles fall toward higher rows, or
/// along the portal drop lines on stages with portals.
/// </summary>
public class TileBoard
{
    #region Fields

    private int m_rows;
    private int m_columns;

    public Tile[] m_tiles;
    public TileWrapper[] m_tileWrappers;
    public TileUnderlay[] m_tileUnderlays;

    // Cells that are part of the board (a non-empty kind preset)
    private bool[] m_validLocations;

    public List<Tile> m_etcTileSpawner = new List<Tile>();
    public List<Tile> m_onOffSwitchList = new List<Tile>();
    public List<TileUnderlay> m_siloList = new List<TileUnderlay>();
    public List<Tile> m_generatorLikeMagicHatList = new List<Tile>();

    private List<List<Tile>> m_matchedList = new List<List<Tile>>();

    private StageSpec m_stageSpec;

    // Times a spawn is redrawn when the spawn limits refuse the drawn tile
    private const int SpawnRetryMax = 20;

    #endregion

    #region Properties

    public int Rows { get { return m_rows; } }
    public int Columns { get { return m_columns; } }

    /// <summary>
    /// Groups found by the last FindMatchTiles: same-coloured normal tiles, connected specials and
    /// connected merge objects.
    /// </summary>
    public List<List<Tile>> MatchedList { get { return m_matchedList; } }

    #endregion

    public TileBoard(int rows, int columns)
    {
        m_rows = rows;
        m_columns = columns;

        m_tiles = new Tile[rows * columns];
        m_tileWrappers = new TileWrapper[rows * columns];
        m_tileUnderlays = new TileUnderlay[rows * columns];
        m_validLocations = new bool[rows * columns];
    }

    #region Initialize

    /// <summary>
    /// Empties every layer and list.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < m_tiles.Length; i++)
        {
            m_tiles[i] = null;
            m_tileWrappers[i] = null;
            m_tileUnderlays[i] = null;
            m_validLocations[i] = false;
        }

        m_etcTileSpawner.Clear();
        m_onOffSwitchList.Clear();
        m_siloList.Clear();
        m_generatorLikeMagicHatList.Clear();
        m_matchedList.Clear();
    }

    /// <summary>
    /// Builds the board from the stage presets. Cells with a random preset draw from the stage's
    /// spawn table within the spawn limits. After a failed play (GameManager's retry probability),
    /// a board that offers no item-sized group is drawn again once.
    /// </summary>
    public void Initialize(StageSpec stageSpec)
    {
        m_stageSpec = stageSpec;

        Fill(stageSpec);

        GameManager gameManager = TMonoSingleton<GameManager>.Instance;
        if (gameManager != null && gameManager.m_tileBoardInitializeRetryProbCurrent > 0)
        {
            if (Random.Range(0, 100) < gameManager.m_tileBoardInitializeRetryProbCurrent && HasItemSizedGroup() == false)
            {
                if (gameManager.TileSpawnChecker != null)
                {
                    gameManager.TileSpawnChecker.Reset();
                    gameManager.TileSpawnChecker.Initialize(stageSpec);
                }

                Fill(stageSpec);
            }
        }
    }

    private void Fill(StageSpec stageSpec)
    {
        Reset();

        for (int row = 0; row < m_rows; row++)
        {
            for (int column = 0; column < m_columns; column++)
            {
                int index = row * m_columns + column;
                TileKind presetKind = (TileKind)stageSpec.TileKindPreset[index];
                if (presetKind == TileKind.none)
                {
                    continue;
                }

                m_validLocations[index] = true;

                ProtoBufClientData.TileInfo tileInfo = stageSpec.GetTileInfo(row, column);
                if (presetKind == TileKind.failExp)
                {
                    tileInfo = DrawSpawnableTile(-1);
                }

                if (tileInfo.kind == (int)TileKind.none)
                {
                    continue;
                }

                TileKind kind = (TileKind)tileInfo.kind;
                int count = tileInfo.count;
                if (Tile.IsMultiTile(kind))
                {
                    count = FindMultiTileID(stageSpec, row, column);
                }

                CreateTile(kind, (TileColorInfo)tileInfo.color, count, row, column);

                byte wrapperCount;
                TileKind wrapperKind = stageSpec.GetTileWrapper(row, column, out wrapperCount);
                if (wrapperKind != TileKind.none)
                {
                    AddWrapperAt(wrapperKind, row, column, wrapperCount);
                }
            }
        }

        // Underlays may lie under cells whose tile is drawn later, so they are read in a second pass.
        for (int row = 0; row < m_rows; row++)
        {
            for (int column = 0; column < m_columns; column++)
            {
                byte underlayCount;
                TileKind underlayKind = stageSpec.GetTileUnderlay(row, column, out underlayCount);
                if (underlayKind == TileKind.none)
                {
                    continue;
                }

                TileUnderlay underlay = new TileUnderlay();
                underlay.m_row = row;
                underlay.m_column = column;
                underlay.m_kind = underlayKind;
                underlay.m_colorInfo = TileColorInfo.none;
                underlay.m_count = underlayCount;
                m_tileUnderlays[row * m_columns + column] = underlay;

                if (underlayKind == TileKind.UnderlayerItemMaker)
                {
                    m_siloList.Add(underlay);
                }
            }
        }
    }

    private int FindMultiTileID(StageSpec stageSpec, int row, int column)
    {
        if (stageSpec.MultiTiles == null)
        {
            return 0;
        }

        foreach (ProtoBufClientData.MultiTile multiTile in stageSpec.MultiTiles)
        {
            if (multiTile.TopLeftRow <= row && row <= multiTile.BottomRightRow &&
                multiTile.TopLeftColumn <= column && column <= multiTile.BottomRightColumn)
            {
                return multiTile.ID;
            }
        }

        return 0;
    }

    private bool HasItemSizedGroup()
    {
        FindMatchTiles();
        foreach (List<Tile> group in m_matchedList)
        {
            if (group[0].IsNormalTile() && group.Count >= GameManager.MinimumItemCount)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Lookups

    public bool IsInTileBoard(int row, int column)
    {
        return 0 <= row && row < m_rows && 0 <= column && column < m_columns;
    }

    /// <summary>
    /// True for a cell that is part of the board, whether or not a tile is on it.
    /// </summary>
    public bool IsValidTileLocation(int row, int column)
    {
        if (IsInTileBoard(row, column) == false)
        {
            return false;
        }

        return m_validLocations[row * m_columns + column];
    }

    public Tile GetTileAt(int row, int column)
    {
        if (IsInTileBoard(row, column) == false)
        {
            return null;
        }

        return m_tiles[row * m_columns + column];
    }

    public TileWrapper GetTileWrapperAt(int row, int column)
    {
        if (IsInTileBoard(row, column) == false)
        {
            return null;
        }

        return m_tileWrappers[row * m_columns + column];
    }

    public TileUnderlay GetTileUnderlayAt(int row, int column)
    {
        if (IsInTileBoard(row, column) == false)
        {
            return null;
        }

        return m_tileUnderlays[row * m_columns + column];
    }

    /// <summary>
    /// A fence holds its cell: the tile under it neither moves nor lets tiles pass.
    /// </summary>
    public bool HasFixingWrapper(int row, int column)
    {
        TileWrapper wrapper = GetTileWrapperAt(row, column);
        return wrapper != null && wrapper.IsMoveFixer();
    }

    public bool HasFixingWrapper(Tile tile)
    {
        return HasFixingWrapper(tile.m_row, tile.m_column);
    }

    #endregion

    #region Changes

    /// <summary>
    /// Puts a tile (or null, to empty the cell) on a cell. The tile's own row and column are not
    /// changed.
    /// </summary>
    public void SetTileAt(Tile tile, int row, int column)
    {
        if (IsInTileBoard(row, column) == false)
        {
            return;
        }

        m_tiles[row * m_columns + column] = tile;
    }

    public void SetTileAt(Tile tile)
    {
        SetTileAt(tile, tile.m_row, tile.m_column);
    }

    public void RemoveTile(int row, int column)
    {
        SetTileAt(null, row, column);
    }

    /// <summary>
    /// Takes destroyed tiles off the board and off the spawn checker's board count.
    /// </summary>
    public void RemoveTiles(List<Tile> tiles)
    {
        TileSpawnChecker spawnChecker = GetSpawnChecker();
        foreach (Tile tile in tiles)
        {
            if (tile == null)
            {
                continue;
            }

            if (GetTileAt(tile.m_row, tile.m_column) == tile)
            {
                RemoveTile(tile.m_row, tile.m_column);
            }

            if (spawnChecker != null)
            {
                spawnChecker.RemoveOnBoard(tile.m_kind, tile.m_colorInfo);
            }

            m_etcTileSpawner.Remove(tile);
            m_onOffSwitchList.Remove(tile);
            m_generatorLikeMagicHatList.Remove(tile);
        }
    }

    public void RemoveTileWrapper(int row, int column)
    {
        if (IsInTileBoard(row, column) == false)
        {
            return;
        }

        m_tileWrappers[row * m_columns + column] = null;
    }

    public void RemoveTileWrappers(List<TileWrapper> wrappers)
    {
        foreach (TileWrapper wrapper in wrappers)
        {
            if (GetTileWrapperAt(wrapper.m_row, wrapper.m_column) == wrapper)
            {
                RemoveTileWrapper(wrapper.m_row, wrapper.m_column);
            }
        }
    }

    public void RemoveTileUnderlay(int row, int column)
    {
        TileUnderlay underlay = GetTileUnderlayAt(row, column);
        if (underlay == null)
        {
            return;
        }

        m_siloList.Remove(underlay);
        m_tileUnderlays[row * m_columns + column] = null;
    }

    /// <summary>
    /// Makes a tile on a cell and counts it as spawned. A random colour is resolved from the
    /// stage's spawn table for the kind.
    /// </summary>
    public Tile CreateTile(TileKind kind, TileColorInfo colorInfo, int count, int row, int column)
    {
        if (colorInfo == TileColorInfo.random)
        {
            colorInfo = ResolveRandomColor(kind);
        }

        Tile tile = new Tile(kind, colorInfo, count, row, column);
        SetTileAt(tile);

        if (kind == TileKind.etc_tileSpawner)
        {
            m_etcTileSpawner.Add(tile);
        }
        else if (kind == TileKind.Lever || kind == TileKind.Switch)
        {
            m_onOffSwitchList.Add(tile);
        }
        else if (kind == TileKind.ItemMaker)
        {
            m_generatorLikeMagicHatList.Add(tile);
        }

        TileSpawnChecker spawnChecker = GetSpawnChecker();
        if (spawnChecker != null)
        {
            spawnChecker.AddSpawn(tile.m_kind, tile.m_colorInfo);
        }

        return tile;
    }

    /// <summary>
    /// Makes the special a big match earns, on the tapped tile's cell: 5-6 tiles a line missile,
    /// 7-8 a bomb, more a colour cube of the matched colour.
    /// </summary>
    public Tile CreateItem(Tile selectedTile, int matchedCount)
    {
        TileKind kind;
        TileColorInfo colorInfo = TileColorInfo.none;

        if (GameManager.MissileMinCount <= matchedCount && matchedCount <= GameManager.MissileMaxCount)
        {
            kind = Random.Range(0, 2) == 0 ? TileKind.special_horizontal : TileKind.special_vertical;
        }
        else if (GameManager.BombMinCount <= matchedCount && matchedCount <= GameManager.BombMaxCount)
        {
            kind = TileKind.special_bomb;
        }
        else
        {
            kind = TileKind.special_colorcube;
            colorInfo = selectedTile.m_colorInfo;
            if (colorInfo == TileColorInfo.none || colorInfo == TileColorInfo.random)
            {
                colorInfo = Tile.GetRandomColor();
            }
        }

        return CreateTile(kind, colorInfo, 0, selectedTile.m_row, selectedTile.m_column);
    }

    public TileWrapper AddWrapperAt(TileKind kind, int row, int column, int count)
    {
        TileWrapper wrapper = new TileWrapper();
        wrapper.m_row = row;
        wrapper.m_column = column;
        wrapper.m_kind = kind;
        wrapper.m_colorInfo = TileColorInfo.none;
        wrapper.m_count = count;

        if (IsInTileBoard(row, column))
        {
            m_tileWrappers[row * m_columns + column] = wrapper;
        }

        return wrapper;
    }

    public void UncheckAllTiles()
    {
        foreach (Tile tile in m_tiles)
        {
            if (tile != null)
            {
                tile.m_alreadyChecked = false;
            }
        }
    }

    public void UncheckUnderlays()
    {
        foreach (TileUnderlay underlay in m_tileUnderlays)
        {
            if (underlay != null)
            {
                underlay.m_alreadyChecked = false;
            }
        }
    }

    #endregion

    #region Match

    /// <summary>
    /// Collects the group of the tile on a cell into matchedTiles and returns its size. A normal
    /// tile groups with connected normal tiles of its colour, a special with connected specials, a
    /// merge object (mergeObject) with connected merge objects; tiles already checked since
    /// UncheckAllTiles are not taken again. Fenced tiles join a group but, unless
    /// passFixingWrapper, do not carry it further; they are added to removedTileCount because the
    /// match only breaks their fence. Obstacles next to a normal group (ice, light objects, magic
    /// boxes, generators, switches, multi-tile pieces) are added to matchedTiles without counting,
    /// as the match hits them.
    /// </summary>
    public int CheckMatched(ref List<Tile> matchedTiles, int row, int column, bool passFixingWrapper, bool mergeObject, ref int removedTileCount)
    {
        Tile startTile = GetTileAt(row, column);
        if (startTile == null || startTile.m_alreadyChecked)
        {
            return 0;
        }

        List<Tile> group = CollectGroup(startTile, mergeObject, passFixingWrapper, true);

        int count = 0;
        foreach (Tile tile in group)
        {
            matchedTiles.Add(tile);
            count++;
            if (HasFixingWrapper(tile))
            {
                removedTileCount++;
            }
        }

        if (mergeObject == false && startTile.IsNormalTile())
        {
            foreach (Tile tile in group)
            {
                if (HasFixingWrapper(tile))
                {
                    continue;
                }

                AddNearObstacle(tile.m_row - 1, tile.m_column, startTile.m_colorInfo, matchedTiles);
                AddNearObstacle(tile.m_row + 1, tile.m_column, startTile.m_colorInfo, matchedTiles);
                AddNearObstacle(tile.m_row, tile.m_column - 1, startTile.m_colorInfo, matchedTiles);
                AddNearObstacle(tile.m_row, tile.m_column + 1, startTile.m_colorInfo, matchedTiles);
            }
        }

        return count;
    }

    private void AddNearObstacle(int row, int column, TileColorInfo matchedColor, List<Tile> matchedTiles)
    {
        Tile tile = GetTileAt(row, column);
        if (tile == null || tile.m_alreadyChecked || tile.waitForDestroy)
        {
            return;
        }

        bool hit = false;
        switch (tile.m_kind)
        {
            case TileKind.Ice:
            case TileKind.NormalLightObject:
            case TileKind.MultilayeredLightObject:
            case TileKind.DurableLightObject:
            case TileKind.MagicBox:
            case TileKind.obstacle_locationChanger:
            case TileKind.BigMultilayeredObject:
                hit = true;
                break;
            case TileKind.ColorLightObject:
                hit = tile.m_colorInfo == TileColorInfo.none || tile.m_colorInfo == matchedColor;
                break;
            default:
                hit = tile.IsGenerator() || tile.IsSwitch();
                break;
        }

        if (hit)
        {
            tile.m_alreadyChecked = true;
            matchedTiles.Add(tile);
        }
    }

    /// <summary>
    /// Flood fill over the four neighbours. With markChecked the tiles' visit flags are used (and
    /// set); otherwise only a local visit list.
    /// </summary>
    private List<Tile> CollectGroup(Tile startTile, bool mergeObject, bool passFixingWrapper, bool markChecked)
    {
        List<Tile> group = new List<Tile>();
        HashSet<Tile> visited = new HashSet<Tile>();
        Queue<Tile> queue = new Queue<Tile>();

        queue.Enqueue(startTile);
        visited.Add(startTile);
        if (markChecked)
        {
            startTile.m_alreadyChecked = true;
        }

        while (queue.Count > 0)
        {
            Tile tile = queue.Dequeue();
            group.Add(tile);

            if (tile != startTile && passFixingWrapper == false && HasFixingWrapper(tile))
            {
                continue;
            }

            for (int side = 0; side < 4; side++)
            {
                int nextRow = tile.m_row + (side == 0 ? -1 : side == 1 ? 1 : 0);
                int nextColumn = tile.m_column + (side == 2 ? -1 : side == 3 ? 1 : 0);
                Tile next = GetTileAt(nextRow, nextColumn);
                if (next == null || visited.Contains(next))
                {
                    continue;
                }

                if (markChecked && next.m_alreadyChecked)
                {
                    continue;
                }

                if (IsSameGroup(startTile, next, mergeObject) == false)
                {
                    continue;
                }

                visited.Add(next);
                if (markChecked)
                {
                    next.m_alreadyChecked = true;
                }
                queue.Enqueue(next);
            }
        }

        return group;
    }

    private bool IsSameGroup(Tile startTile, Tile tile, bool mergeObject)
    {
        if (mergeObject || startTile.m_kind == TileKind.MergeObject)
        {
            return tile.m_kind == TileKind.MergeObject;
        }

        if (startTile.IsNormalTile())
        {
            return tile.IsNormalTile()
                && tile.m_colorInfo == startTile.m_colorInfo
                && tile.m_colorInfo != TileColorInfo.none;
        }

        if (startTile.IsItem())
        {
            return tile.IsItem();
        }

        return false;
    }

    /// <summary>
    /// Finds every group on the board into MatchedList: same-coloured normal tiles and merge objects
    /// of two or more, and connected specials (a lone special too, since a tap fires it). Returns
    /// true when the board has a move: a group with two tiles free of fences, or a free special.
    /// </summary>
    public bool FindMatchTiles()
    {
        m_matchedList.Clear();

        HashSet<Tile> grouped = new HashSet<Tile>();
        bool hasMove = false;

        foreach (Tile tile in m_tiles)
        {
            if (tile == null || grouped.Contains(tile) || tile.waitForDestroy)
            {
                continue;
            }

            if (tile.IsNormalTile() == false && tile.IsItem() == false && tile.m_kind != TileKind.MergeObject)
            {
                continue;
            }

            List<Tile> group = CollectGroup(tile, false, false, false);
            foreach (Tile member in group)
            {
                grouped.Add(member);
            }

            int freeCount = group.FindAll(t => HasFixingWrapper(t) == false).Count;
            if (tile.IsItem())
            {
                m_matchedList.Add(group);
                if (freeCount > 0)
                {
                    hasMove = true;
                }
            }
            else if (group.Count >= 2)
            {
                m_matchedList.Add(group);
                if (freeCount >= 2)
                {
                    hasMove = true;
                }
            }
        }

        return hasMove;
    }

    #endregion

    #region Specials

    /// <summary>
    /// The bomb and the 3x3 square around it.
    /// </summary>
    public void UseSpecialBomb(Tile bombTile, ref List<Tile> matchedTiles, int destroySequence)
    {
        AddSource(bombTile, matchedTiles);
        AddArea(bombTile, bombTile.m_row - 1, bombTile.m_column - 1, bombTile.m_row + 1, bombTile.m_column + 1, matchedTiles, destroySequence);
    }

    /// <summary>
    /// A horizontal missile takes its row, a vertical one its column, a cross both.
    /// </summary>
    public void UseSpecialMissile(Tile missileTile, ref List<Tile> matchedTiles, int destroySequence)
    {
        AddSource(missileTile, matchedTiles);

        if (missileTile.m_kind == TileKind.special_horizontal || missileTile.m_kind == TileKind.special_cross)
        {
            AddArea(missileTile, missileTile.m_row, 0, missileTile.m_row, m_columns - 1, matchedTiles, destroySequence);
        }

        if (missileTile.m_kind == TileKind.special_vertical || missileTile.m_kind == TileKind.special_cross)
        {
            AddArea(missileTile, 0, missileTile.m_column, m_rows - 1, missileTile.m_column, matchedTiles, destroySequence);
        }
    }

    /// <summary>
    /// Every tile of the cube's colour. The hit tiles are marked with the cube's wave so the cube's
    /// effect finds them.
    /// </summary>
    public void UseColorCube(Tile cubeTile, ref List<Tile> matchedTiles, int destroySequence)
    {
        AddSource(cubeTile, matchedTiles);

        TileColorInfo colorInfo = cubeTile.m_colorInfo;
        if (colorInfo == TileColorInfo.none || colorInfo == TileColorInfo.random)
        {
            colorInfo = GetMostColorOnBoard();
        }

        foreach (Tile tile in m_tiles)
        {
            if (tile == null || tile == cubeTile)
            {
                continue;
            }

            if (tile.CanDestroyByColorCube(colorInfo) == false)
            {
                continue;
            }

            if (AddTarget(cubeTile, tile, matchedTiles, destroySequence))
            {
                tile.destroyByCube = true;
                tile.cubeSequenceNum = destroySequence;
            }
        }
    }

    /// <summary>
    /// Two cubes: every tile on the board.
    /// </summary>
    public void UseSuperCube(Tile cubeTile, ref List<Tile> matchedTiles, int destroySequence)
    {
        AddSource(cubeTile, matchedTiles);
        AddArea(cubeTile, 0, 0, m_rows - 1, m_columns - 1, matchedTiles, destroySequence);
    }

    /// <summary>
    /// A cube with a bomb: every plain tile of the colour turns into a bomb. The new bombs are
    /// appended unmarked, so the caller fires them one by one.
    /// </summary>
    public void UseBombCube(Tile cubeTile, ref List<Tile> matchedTiles, TileColorInfo colorInfo, int destroySequence)
    {
        TransformColorTiles(cubeTile, matchedTiles, colorInfo, false);
    }

    /// <summary>
    /// A cube with a missile: every plain tile of the colour turns into a line missile.
    /// </summary>
    public void UseMissileCube(Tile cubeTile, ref List<Tile> matchedTiles, TileColorInfo colorInfo, int destroySequence)
    {
        TransformColorTiles(cubeTile, matchedTiles, colorInfo, true);
    }

    /// <summary>
    /// Two bombs: the 5x5 square around the tapped tile.
    /// </summary>
    public void UseSuperBomb(Tile bombTile, ref List<Tile> matchedTiles, int destroySequence)
    {
        AddSource(bombTile, matchedTiles);
        AddArea(bombTile, bombTile.m_row - 2, bombTile.m_column - 2, bombTile.m_row + 2, bombTile.m_column + 2, matchedTiles, destroySequence);
    }

    /// <summary>
    /// A bomb with a missile: three rows and three columns through the tapped tile.
    /// </summary>
    public void UseBombMissile(Tile tile, ref List<Tile> matchedTiles, int destroySequence)
    {
        AddSource(tile, matchedTiles);
        AddArea(tile, tile.m_row - 1, 0, tile.m_row + 1, m_columns - 1, matchedTiles, destroySequence);
        AddArea(tile, 0, tile.m_column - 1, m_rows - 1, tile.m_column + 1, matchedTiles, destroySequence);
    }

    /// <summary>
    /// Two missiles: the row and the column of the tapped tile.
    /// </summary>
    public void UseCrossMissile(Tile tile, ref List<Tile> matchedTiles, int destroySequence)
    {
        AddSource(tile, matchedTiles);
        AddArea(tile, tile.m_row, 0, tile.m_row, m_columns - 1, matchedTiles, destroySequence);
        AddArea(tile, 0, tile.m_column, m_rows - 1, tile.m_column, matchedTiles, destroySequence);
    }

    private void AddSource(Tile sourceTile, List<Tile> matchedTiles)
    {
        if (matchedTiles.Contains(sourceTile) == false)
        {
            matchedTiles.Add(sourceTile);
        }
    }

    private void AddArea(Tile sourceTile, int topRow, int leftColumn, int bottomRow, int rightColumn, List<Tile> matchedTiles, int destroySequence)
    {
        for (int row = topRow; row <= bottomRow; row++)
        {
            for (int column = leftColumn; column <= rightColumn; column++)
            {
                Tile tile = GetTileAt(row, column);
                if (tile == null || tile == sourceTile)
                {
                    continue;
                }

                AddTarget(sourceTile, tile, matchedTiles, destroySequence);
            }
        }
    }

    /// <summary>
    /// Marks one hit tile for the wave. A special that is hit fires in the next wave, and is marked
    /// touchedByOtherItem so it is not fired again.
    /// </summary>
    private bool AddTarget(Tile sourceTile, Tile tile, List<Tile> matchedTiles, int destroySequence)
    {
        if (tile.waitForDestroy)
        {
            return false;
        }

        if (tile.CanDestroy() == false && tile.IsGenerator() == false && tile.IsSwitch() == false)
        {
            return false;
        }

        tile.waitForDestroy = true;
        tile.destroySequence = destroySequence;
        tile.destroyedBy = sourceTile.m_kind;
        if (matchedTiles.Contains(tile) == false)
        {
            matchedTiles.Add(tile);
        }

        if (tile.IsItem() && tile.touchedByOtherItem == false && HasFixingWrapper(tile) == false)
        {
            tile.touchedByOtherItem = true;
            tile.destroySequence = destroySequence + 1;
            FireItem(tile, matchedTiles, destroySequence + 1);
        }

        return true;
    }

    private void FireItem(Tile itemTile, List<Tile> matchedTiles, int destroySequence)
    {
        switch (itemTile.m_kind)
        {
            case TileKind.special_bomb:
                UseSpecialBomb(itemTile, ref matchedTiles, destroySequence);
                break;
            case TileKind.special_horizontal:
            case TileKind.special_vertical:
            case TileKind.special_cross:
                UseSpecialMissile(itemTile, ref matchedTiles, destroySequence);
                break;
            case TileKind.special_colorcube:
                UseColorCube(itemTile, ref matchedTiles, destroySequence);
                break;
            case TileKind.special_superbomb:
                UseSuperBomb(itemTile, ref matchedTiles, destroySequence);
                break;
            case TileKind.special_bombmissile:
                UseBombMissile(itemTile, ref matchedTiles, destroySequence);
                break;
            case TileKind.special_supercube:
                UseSuperCube(itemTile, ref matchedTiles, destroySequence);
                break;
        }
    }

    private void TransformColorTiles(Tile cubeTile, List<Tile> matchedTiles, TileColorInfo colorInfo, bool toMissile)
    {
        if (colorInfo == TileColorInfo.none || colorInfo == TileColorInfo.random)
        {
            colorInfo = GetMostColorOnBoard();
        }

        TileSpawnChecker spawnChecker = GetSpawnChecker();
        foreach (Tile tile in m_tiles)
        {
            if (tile == null || tile == cubeTile || tile.waitForDestroy)
            {
                continue;
            }

            if (tile.CanTransformBySkill() == false || tile.m_colorInfo != colorInfo || HasFixingWrapper(tile))
            {
                continue;
            }

            if (spawnChecker != null)
            {
                spawnChecker.RemoveOnBoard(tile.m_kind, tile.m_colorInfo);
            }

            tile.m_prevKind = tile.m_kind;
            tile.m_prevColorInfo = tile.m_colorInfo;
            if (toMissile)
            {
                tile.m_kind = Random.Range(0, 2) == 0 ? TileKind.special_horizontal : TileKind.special_vertical;
            }
            else
            {
                tile.m_kind = TileKind.special_bomb;
            }
            tile.m_colorInfo = TileColorInfo.none;

            if (spawnChecker != null)
            {
                spawnChecker.AddSpawn(tile.m_kind, tile.m_colorInfo);
            }

            matchedTiles.Add(tile);
        }
    }

    private TileColorInfo GetMostColorOnBoard()
    {
        Dictionary<TileColorInfo, int> counts = new Dictionary<TileColorInfo, int>();
        TileColorInfo mostColor = Tile.GetRandomColor();
        int mostCount = 0;
        foreach (Tile tile in m_tiles)
        {
            if (tile == null || tile.IsNormalTile() == false || tile.m_colorInfo == TileColorInfo.none)
            {
                continue;
            }

            int count;
            counts.TryGetValue(tile.m_colorInfo, out count);
            count++;
            counts[tile.m_colorInfo] = count;
            if (count > mostCount)
            {
                mostCount = count;
                mostColor = tile.m_colorInfo;
            }
        }

        return mostColor;
    }

    #endregion

    #region Query lists

    public List<Tile> GetHorizontalTiles(int row)
    {
        List<Tile> tiles = new List<Tile>();
        for (int column = 0; column < m_columns; column++)
        {
            Tile tile = GetTileAt(row, column);
            if (tile != null && tile.CanDestroy())
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    public List<Tile> GetVerticalTiles(int column)
    {
        List<Tile> tiles = new List<Tile>();
        for (int row = 0; row < m_rows; row++)
        {
            Tile tile = GetTileAt(row, column);
            if (tile != null && tile.CanDestroy())
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    public List<Tile> GetColorMatchTiles(TileColorInfo colorInfo)
    {
        List<Tile> tiles = new List<Tile>();
        foreach (Tile tile in m_tiles)
        {
            if (tile != null && tile.CanDestroyByColorCube(colorInfo))
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// The biggest group a tap would clear, or a lone special; null when the board has no move.
    /// </summary>
    public List<Tile> GetAvailableTileHint()
    {
        FindMatchTiles();

        List<Tile> hint = null;
        foreach (List<Tile> group in m_matchedList)
        {
            List<Tile> freeTiles = group.FindAll(t => HasFixingWrapper(t) == false);
            if (freeTiles.Count == 0)
            {
                continue;
            }

            if (group[0].IsItem() == false && freeTiles.Count < 2)
            {
                continue;
            }

            if (hint == null || freeTiles.Count > hint.Count)
            {
                hint = freeTiles;
            }
        }

        return hint;
    }

    public List<Tile> GetGeneratorTiles()
    {
        List<Tile> tiles = new List<Tile>();
        foreach (Tile tile in m_tiles)
        {
            if (tile != null && tile.IsGenerator())
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// Plain normal tiles that are free: not fenced and not about to be destroyed.
    /// </summary>
    public List<Tile> GetTransformableTiles()
    {
        List<Tile> tiles = new List<Tile>();
        foreach (Tile tile in m_tiles)
        {
            if (tile == null || tile.waitForDestroy)
            {
                continue;
            }

            if (tile.CanTransformBySkill() && HasFixingWrapper(tile) == false)
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// Plain normal tiles with no wrapper at all, for the starter items.
    /// </summary>
    public List<Tile> GetTransformableTilesAtStartup()
    {
        List<Tile> tiles = new List<Tile>();
        foreach (Tile tile in m_tiles)
        {
            if (tile == null || tile.waitForDestroy)
            {
                continue;
            }

            if (tile.CanTransformBySkill() && GetTileWrapperAt(tile.m_row, tile.m_column) == null)
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// Normal tiles with no wrapper, which a bubble maker may wrap.
    /// </summary>
    public List<Tile> GetWrapperlessTiles()
    {
        List<Tile> tiles = new List<Tile>();
        foreach (Tile tile in m_tiles)
        {
            if (tile == null || tile.waitForDestroy)
            {
                continue;
            }

            if (tile.IsNormalTile() && GetTileWrapperAt(tile.m_row, tile.m_column) == null)
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// Collectibles that sit on the last cell of their fall line.
    /// </summary>
    public List<Tile> CheckToyApproachAtBottom()
    {
        List<Tile> tiles = new List<Tile>();
        foreach (List<RowColumn> line in GetFallLines())
        {
            if (line.Count == 0)
            {
                continue;
            }

            RowColumn bottom = line[line.Count - 1];
            Tile tile = GetTileAt(bottom.row, bottom.column);
            if (tile != null && tile.m_kind == TileKind.DropObject && tiles.Contains(tile) == false)
            {
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// Cells next to ice that ice may spread to: empty board cells, or plain tiles with no wrapper.
    /// </summary>
    public List<TileRowColumn> GetIceableTiles()
    {
        List<TileRowColumn> cells = new List<TileRowColumn>();
        HashSet<int> added = new HashSet<int>();

        foreach (Tile iceTile in m_tiles)
        {
            if (iceTile == null || iceTile.m_kind != TileKind.Ice)
            {
                continue;
            }

            for (int side = 0; side < 4; side++)
            {
                int row = iceTile.m_row + (side == 0 ? -1 : side == 1 ? 1 : 0);
                int column = iceTile.m_column + (side == 2 ? -1 : side == 3 ? 1 : 0);
                if (IsValidTileLocation(row, column) == false || added.Contains(row * m_columns + column))
                {
                    continue;
                }

                if (GetTileWrapperAt(row, column) != null)
                {
                    continue;
                }

                Tile tile = GetTileAt(row, column);
                if (tile != null && (tile.CanTransformBySkill() == false || tile.waitForDestroy))
                {
                    continue;
                }

                added.Add(row * m_columns + column);
                cells.Add(new TileRowColumn(tile, row, column));
            }
        }

        return cells;
    }

    /// <summary>
    /// The ice tile next to a cell that ice spread to.
    /// </summary>
    public Tile FindNearIceTile(int row, int column)
    {
        for (int side = 0; side < 4; side++)
        {
            Tile tile = GetTileAt(row + (side == 0 ? -1 : side == 1 ? 1 : 0), column + (side == 2 ? -1 : side == 3 ? 1 : 0));
            if (tile != null && tile.m_kind == TileKind.Ice)
            {
                return tile;
            }
        }

        return null;
    }

    /// <summary>
    /// The view of the tile at a board index (row * Columns + column), for the tutorial arrow.
    /// </summary>
    public GameObject GetTutorialTileObject(int tileIndex)
    {
        if (tileIndex < 0 || tileIndex >= m_tiles.Length || m_tiles[tileIndex] == null)
        {
            return null;
        }

        return m_tiles[tileIndex].m_linkedGameObject;
    }

    /// <summary>
    /// Moves the views of the tiles at the given board indexes to a layer and returns them.
    /// </summary>
    public List<GameObject> ChangeLayerTargetTiles(List<int> tileIndexes, int layer)
    {
        List<GameObject> tileObjects = new List<GameObject>();
        foreach (int tileIndex in tileIndexes)
        {
            GameObject tileObject = GetTutorialTileObject(tileIndex);
            if (tileObject == null)
            {
                continue;
            }

            BPUtillity.SetLayerRecursively(tileObject, layer);
            tileObjects.Add(tileObject);
        }

        return tileObjects;
    }

    #endregion

    #region Gravity and refill

    /// <summary>
    /// Lets tiles fall into the empty cells below them and returns the tiles that moved, with their
    /// new row and column. Tiles fall down their column, through holes in the board, and on stages
    /// with portals along the portal drop lines; fixed pieces and fenced cells stop the fall. Cells
    /// under a fixed piece are filled from the sides where no tile can reach them from above.
    /// </summary>
    public List<Tile> FillEmptyPlace()
    {
        List<Tile> movedTiles = new List<Tile>();
        List<List<RowColumn>> lines = GetFallLines();

        bool moved = true;
        while (moved)
        {
            foreach (List<RowColumn> line in lines)
            {
                FallAlongLine(line, movedTiles);
            }

            moved = SlideIntoBlockedCell(movedTiles);
        }

        return movedTiles;
    }

    private void FallAlongLine(List<RowColumn> line, List<Tile> movedTiles)
    {
        int target = line.Count - 1;
        for (int i = line.Count - 1; i >= 0; i--)
        {
            RowColumn cell = line[i];
            Tile tile = GetTileAt(cell.row, cell.column);

            if (IsBlockingCell(cell.row, cell.column, tile))
            {
                target = i - 1;
                continue;
            }

            if (tile == null)
            {
                continue;
            }

            if (target != i)
            {
                RowColumn targetCell = line[target];
                MoveTile(tile, targetCell.row, targetCell.column, movedTiles);
            }

            target--;
        }
    }

    /// <summary>
    /// Without portals: an empty cell whose column above is cut off by a fixed piece (not a spawner,
    /// which fills its own column) takes a tile from the cell diagonally above it. Returns true when
    /// a tile moved.
    /// </summary>
    private bool SlideIntoBlockedCell(List<Tile> movedTiles)
    {
        if (HasPortalLines())
        {
            return false;
        }

        for (int row = m_rows - 1; row > 0; row--)
        {
            for (int column = 0; column < m_columns; column++)
            {
                if (IsValidTileLocation(row, column) == false || GetTileAt(row, column) != null || HasFixingWrapper(row, column))
                {
                    continue;
                }

                if (IsCutOffFromAbove(row, column) == false)
                {
                    continue;
                }

                for (int side = -1; side <= 1; side += 2)
                {
                    Tile tile = GetTileAt(row - 1, column + side);
                    if (tile == null || IsMovable(tile) == false || HasFixingWrapper(tile))
                    {
                        continue;
                    }

                    MoveTile(tile, row, column, movedTiles);
                    return true;
                }
            }
        }

        return false;
    }

    private bool IsCutOffFromAbove(int row, int column)
    {
        for (int upperRow = row - 1; upperRow >= 0; upperRow--)
        {
            if (IsValidTileLocation(upperRow, column) == false)
            {
                continue;
            }

            Tile tile = GetTileAt(upperRow, column);
            if (tile == null && HasFixingWrapper(upperRow, column) == false)
            {
                continue;
            }

            if (tile != null && tile.m_kind == TileKind.etc_tileSpawner)
            {
                return false;
            }

            return IsBlockingCell(upperRow, column, tile);
        }

        return false;
    }

    private void MoveTile(Tile tile, int row, int column, List<Tile> movedTiles)
    {
        RemoveTile(tile.m_row, tile.m_column);
        tile.m_row = row;
        tile.m_column = column;
        SetTileAt(tile);

        if (movedTiles.Contains(tile) == false)
        {
            movedTiles.Add(tile);
        }
    }

    /// <summary>
    /// Fills the empty cells at the top of every fall line with tiles drawn from the stage's spawn
    /// table for the line's entrance column, within the spawn limits. Returns the new tiles, the
    /// deepest of each line first. Lines that start at a spawner are filled by the spawner.
    /// </summary>
    public List<Tile> SpawnNewTiles()
    {
        List<Tile> spawnedTiles = new List<Tile>();

        foreach (List<RowColumn> line in GetFallLines())
        {
            if (line.Count == 0)
            {
                continue;
            }

            Tile firstTile = GetTileAt(line[0].row, line[0].column);
            if (firstTile != null && firstTile.m_kind == TileKind.etc_tileSpawner)
            {
                continue;
            }

            int emptyCount = 0;
            while (emptyCount < line.Count)
            {
                RowColumn cell = line[emptyCount];
                Tile tile = GetTileAt(cell.row, cell.column);
                if (tile != null || IsBlockingCell(cell.row, cell.column, null))
                {
                    break;
                }

                emptyCount++;
            }

            int spawnColumn = line[0].column;
            for (int i = emptyCount - 1; i >= 0; i--)
            {
                ProtoBufClientData.TileInfo tileInfo = DrawSpawnableTile(spawnColumn);
                if (tileInfo.kind == (int)TileKind.none)
                {
                    break;
                }

                Tile newTile = CreateTile((TileKind)tileInfo.kind, (TileColorInfo)tileInfo.color, tileInfo.count, line[i].row, line[i].column);
                spawnedTiles.Add(newTile);
            }
        }

        return spawnedTiles;
    }

    /// <summary>
    /// Draws from the spawn table of a column (-1 for the whole stage), redrawing while the spawn
    /// limits refuse the kind and colour. Kind none when the column spawns nothing.
    /// </summary>
    private ProtoBufClientData.TileInfo DrawSpawnableTile(int column)
    {
        TileSpawnChecker spawnChecker = GetSpawnChecker();
        ProtoBufClientData.TileInfo tileInfo = new ProtoBufClientData.TileInfo();

        for (int retry = 0; retry < SpawnRetryMax; retry++)
        {
            bool cantSpawn;
            tileInfo = m_stageSpec.GetRandomSpawnableTileType(column, out cantSpawn);
            if (tileInfo.kind == (int)TileKind.none)
            {
                return tileInfo;
            }

            if (spawnChecker == null || spawnChecker.IsActivated == false)
            {
                return tileInfo;
            }

            TileColorInfo colorInfo = (TileColorInfo)tileInfo.color;
            if (spawnChecker.CanSpawn((TileKind)tileInfo.kind, colorInfo, colorInfo == TileColorInfo.random))
            {
                return tileInfo;
            }
        }

        return tileInfo;
    }

    private TileColorInfo ResolveRandomColor(TileKind kind)
    {
        TileColorInfo colorInfo;
        if (m_stageSpec == null)
        {
            return Tile.GetRandomColor();
        }

        m_stageSpec.GetRandomColorBasedOnSpawnableInfo(kind, out colorInfo);
        if (colorInfo == TileColorInfo.random || colorInfo == TileColorInfo.none)
        {
            colorInfo = Tile.GetRandomColor();
        }

        return colorInfo;
    }

    /// <summary>
    /// Each fall line lists cells from top to bottom: the portal manager's drop lines on stages
    /// with portals, otherwise every column's board cells.
    /// </summary>
    private List<List<RowColumn>> GetFallLines()
    {
        List<List<RowColumn>> lines = new List<List<RowColumn>>();

        if (HasPortalLines())
        {
            foreach (KeyValuePair<int, List<RowColumn>> pair in TMonoSingleton<GameManager>.Instance.PortalManager.m_dropLines)
            {
                lines.Add(pair.Value);
            }

            return lines;
        }

        for (int column = 0; column < m_columns; column++)
        {
            List<RowColumn> line = new List<RowColumn>();
            for (int row = 0; row < m_rows; row++)
            {
                if (IsValidTileLocation(row, column))
                {
                    line.Add(new RowColumn(row, column));
                }
            }

            lines.Add(line);
        }

        return lines;
    }

    private bool HasPortalLines()
    {
        GameManager gameManager = TMonoSingleton<GameManager>.Instance;
        return gameManager != null && gameManager.PortalManager != null;
    }

    private bool IsBlockingCell(int row, int column, Tile tile)
    {
        if (HasFixingWrapper(row, column))
        {
            return true;
        }

        return tile != null && IsMovable(tile) == false;
    }

    /// <summary>
    /// Pieces that fall: matching tiles, specials, merge objects, collectibles, light objects and
    /// magic boxes. Ice, heavy objects, generators, switches, spawners and multi-tiles stay put.
    /// </summary>
    private static bool IsMovable(Tile tile)
    {
        if (tile.IsNormalTile() || tile.IsItem())
        {
            return true;
        }

        switch (tile.m_kind)
        {
            case TileKind.MergeObject:
            case TileKind.DropObject:
            case TileKind.NormalLightObject:
            case TileKind.ColorLightObject:
            case TileKind.MultilayeredLightObject:
            case TileKind.DurableLightObject:
            case TileKind.MagicBox:
            case TileKind.obstacle_locationChanger:
                return true;
        }

        return false;
    }

    #endregion

    #region Shuffle

    /// <summary>
    /// Deals the shufflable tiles (not fenced, not being destroyed) out to each other's cells in a
    /// random order. The views are moved by TileBoardView.Shuffle.
    /// </summary>
    public void Shuffle()
    {
        List<Tile> tiles = new List<Tile>();
        foreach (Tile tile in m_tiles)
        {
            if (tile == null || tile.waitForDestroy || tile.CanShuffle() == false || HasFixingWrapper(tile))
            {
                continue;
            }

            tiles.Add(tile);
        }

        List<RowColumn> cells = new List<RowColumn>();
        foreach (Tile tile in tiles)
        {
            cells.Add(new RowColumn(tile.m_row, tile.m_column));
        }

        for (int i = tiles.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            Tile temp = tiles[i];
            tiles[i] = tiles[j];
            tiles[j] = temp;
        }

        for (int i = 0; i < tiles.Count; i++)
        {
            tiles[i].m_row = cells[i].row;
            tiles[i].m_column = cells[i].column;
            SetTileAt(tiles[i]);
        }
    }

    #endregion

    private TileSpawnChecker GetSpawnChecker()
    {
        GameManager gameManager = TMonoSingleton<GameManager>.Instance;
        return gameManager == null ? null : gameManager.TileSpawnChecker;
    }
}
