/*
 * Caps how many tiles of a kind and colour may spawn, both at once on the board and over the whole
 * stage. Initialize reads the stage spec's limits into limit dictionaries with zeroed counters;
 * callers ask CanSpawn before a spawn, report it with AddSpawn, and lower board counts with
 * RemoveOnBoard or RemoveOnBoardBySpecialItemCreation as tiles leave. Horizontal and vertical
 * specials share one etc_missile key and colour cubes always use the random colour, and every
 * method folds kinds this way before building a key. A limit under a kind's random colour covers
 * all colours of that kind together.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileSpawnChecker
{
    /// <summary>
    /// Becomes true once Initialize sees any limit entry, even one with no positive maximum; only
    /// Reset clears it.
    /// </summary>
    public bool IsActivated { get { return m_isActivated; } }
    private bool m_isActivated;

    /// <summary>
    /// A count entry is added exactly when its limit entry is, so counts are only read after
    /// ContainsKey on the matching limit dictionary.
    /// </summary>
    public Dictionary<int, int> m_limitInBoard = new Dictionary<int, int>();
    public Dictionary<int, int> m_countInBoard = new Dictionary<int, int>();

    public Dictionary<int, int> m_limitInStage = new Dictionary<int, int>();
    public Dictionary<int, int> m_countInStage = new Dictionary<int, int>();

    /// <summary>
    /// Packs kind and colour into one int as kind*100+colour: kind 5 with colour 3 gives 503. Keys
    /// stay distinct as long as colour values stay below 100.
    /// </summary>
    public static int GetKey(TileKind kind, TileColorInfo colorInfo)
    {
        return (int)kind * 100 + (int)colorInfo;
    }

    public void Reset()
    {
        m_isActivated = false;

        if (m_limitInBoard != null)
            m_limitInBoard.Clear();
        if (m_countInBoard != null)
            m_countInBoard.Clear();
        if (m_limitInStage != null)
            m_limitInStage.Clear();
        if (m_countInStage != null)
            m_countInStage.Clear();
    }

    /// <summary>
    /// Adds to existing entries without clearing them, so Reset comes first for a new stage. A
    /// maximum of 0 or less adds no limit, and for a repeated key only the first positive maximum
    /// is kept.
    /// </summary>
    public void Initialize(StageSpec spec)
    {
        if (spec.SpawnTileLimits == null)
            return;

        var iter = spec.SpawnTileLimits.GetEnumerator();
        while (iter.MoveNext())
        {
            m_isActivated = true;

            var tileLimit = iter.Current;
            if (tileLimit.kind == (int)TileKind.special_horizontal || tileLimit.kind == (int)TileKind.special_vertical)
            {
                tileLimit.kind = (int)TileKind.etc_missile;
                tileLimit.color = (int)TileColorInfo.none;
            }
            else if (tileLimit.kind == (int)TileKind.special_colorcube)
            {
                tileLimit.color = (int)TileColorInfo.random;
            }

            int key = GetKey((TileKind)tileLimit.kind, (TileColorInfo)tileLimit.color);
            if (tileLimit.maxInBoard > 0 && m_limitInBoard.ContainsKey(key) == false)
            {
                m_limitInBoard.Add(key, tileLimit.maxInBoard);
                m_countInBoard.Add(key, 0);
            }

            if (tileLimit.maxInStage > 0 && m_limitInStage.ContainsKey(key) == false)
            {
                m_limitInStage.Add(key, tileLimit.maxInStage);
                m_countInStage.Add(key, 0);
            }
        }
    }

    /// <summary>
    /// Refuses once a counter has reached its limit, checking the exact key for stage then board,
    /// then, unless ignoreRandom is set, the kind's random-colour key. With a board limit of 2
    /// under random colour and two of that kind on the board in any colours, a third is refused.
    /// </summary>
    public bool CanSpawn(TileKind kind, TileColorInfo color, bool ignoreRandom = false)
    {
        if (kind == TileKind.special_horizontal || kind == TileKind.special_vertical)
        {
            kind = TileKind.etc_missile;
            color = TileColorInfo.none;
        }
        else if (kind == TileKind.special_colorcube)
        {
            color = TileColorInfo.random;
        }

        int key = TileSpawnChecker.GetKey(kind, color);
        int randomKey = TileSpawnChecker.GetKey(kind, TileColorInfo.random);
        // 스테이지 정보에 정해준 타일 리미트 받아옴

        // 색깔이 있는 타일이 튀어나오는 갯수가 특정 개수를 넘는지 검사한다.
        if (m_limitInStage.ContainsKey(key))
        {
            if (m_countInStage[key] >= m_limitInStage[key])
            {
                return false;
            }
        }

        if (m_limitInBoard.ContainsKey(key))
        {
            if (m_countInBoard[key] >= m_limitInBoard[key])
            {
                return false;
            }
        }

        if (ignoreRandom)
        {
            return true;
        }

        if (m_limitInStage.ContainsKey(randomKey))
        {
            if (m_countInStage[randomKey] >= m_limitInStage[randomKey])
            {
                return false;
            }
        }

        if (m_limitInBoard.ContainsKey(randomKey))
        {
            if (m_countInBoard[randomKey] >= m_limitInBoard[randomKey])
            {
                return false;
            }
        }

        return true;
    }

    public void AddSpawn(TileKind kind, TileColorInfo color)
    {
        if (kind == TileKind.special_horizontal || kind == TileKind.special_vertical)
        {
            kind = TileKind.etc_missile;
            color = TileColorInfo.none;
        }
        else if (kind == TileKind.special_colorcube)
        {
            color = TileColorInfo.random;
        }

        int key = TileSpawnChecker.GetKey(kind, color);
        int randomKey = TileSpawnChecker.GetKey(kind, TileColorInfo.random);

        if (m_limitInStage.ContainsKey(key))
            m_countInStage[key]++;
        if (m_limitInBoard.ContainsKey(key))
            m_countInBoard[key]++;
        // The key != randomKey test keeps a random-colour spawn, such as a colour cube, from being
        // counted twice.
        if (key != randomKey && m_limitInStage.ContainsKey(randomKey))
            m_countInStage[randomKey]++;
        if (key != randomKey && m_limitInBoard.ContainsKey(randomKey))
            m_countInBoard[randomKey]++;
    }

    /// <summary>
    /// Lowers only board counters, floored at 0; stage counters never go down, so a stage limit
    /// counts every spawn.
    /// </summary>
    public void RemoveOnBoard(TileKind kind, TileColorInfo color)
    {
        if (kind == TileKind.special_horizontal || kind == TileKind.special_vertical)
        {
            kind = TileKind.etc_missile;
            color = TileColorInfo.none;
        }
        else if (kind == TileKind.special_colorcube)
        {
            color = TileColorInfo.random;
        }

        int key = TileSpawnChecker.GetKey(kind, color);
        int randomKey = TileSpawnChecker.GetKey(kind, TileColorInfo.random);

        if (m_limitInBoard.ContainsKey(key))
        {
            m_countInBoard[key]--;
            if (m_countInBoard[key] < 0)    
                m_countInBoard[key] = 0;
        }

        if (key != randomKey && m_limitInBoard.ContainsKey(randomKey))
        {
            m_countInBoard[randomKey]--;
            if (m_countInBoard[randomKey] < 0)  
                m_countInBoard[randomKey] = 0;
        }
    }

    /// <summary>
    /// Lowers board counts for missiles, bombs and cubes in one step, using keys already in their
    /// folded form.
    /// </summary>
    public void RemoveOnBoardBySpecialItemCreation(int missileCount, int bombCount, int cubeCount)
    {
        int missileKey = TileSpawnChecker.GetKey(TileKind.etc_missile, TileColorInfo.none);
        int bombKey = TileSpawnChecker.GetKey(TileKind.special_bomb, TileColorInfo.none);
        int cubeKey = TileSpawnChecker.GetKey(TileKind.special_colorcube, TileColorInfo.random);

        if (m_limitInBoard.ContainsKey(missileKey))
        {
            m_countInBoard[missileKey] -= missileCount;
        }

        if (m_limitInBoard.ContainsKey(bombKey))
        {
            m_countInBoard[bombKey] -= bombCount;
        }

        if (m_limitInBoard.ContainsKey(cubeKey))
        {
            m_countInBoard[cubeKey] -= cubeCount;
        }
    }
}
