/*
 * Implements a skill that picks tiles to receive a wrapper. Only wrapper target kinds are
 * accepted, and only tiles with no wrapper in their cell are candidates. The chosen tiles are
 * returned in tileList. The wrapper and underlay lists stay null, and no board data is changed
 * here.
 */
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;
using UiManager_ = PelbeLor.Library.TMonoSingleton<UIManager>;
using UnityEngine;

public class MakeWrapper : Skill
{
    public MakeWrapper(SkillData skillData) : base(skillData)
    {
    }

    public override AffectTo Target()
    {
        return AffectTo.TileNormal;
    }

    public override bool IsDestroySkill()
    {
        return false;
    }

    public override bool ActivateForAll(
        TileBoard tileBoard, out List<Tile> tileList, out List<TileWrapper> tileWrapper, out List<TileUnderlay> tileUnderlay)
    {
        tileWrapper = null;
        tileList = null;
        tileUnderlay = null;

        if (Tile.IsWrapperTileKind(m_skillData.targetTile) == false)
        {
            return false;
        }

        var activableTiles = new List<Tile>();
        foreach (Tile t in tileBoard.m_tiles)
        {
            if (t == null)
            {
                continue;
            }

            // Wrappers are indexed row by row: with 9 columns, row 2 column 3 maps to index 2*9+3
            // = 21.
            if (tileBoard.m_tileWrappers[t.m_row * tileBoard.Columns + t.m_column] != null)
            {
                continue;
            }

            activableTiles.Add(t);
        }

        // Random picks without replacement up to targetNum. Zero or less takes every unwrapped
        // tile, and an exhausted pool gives a shorter list.
        if (m_skillData.targetNum > 0)
        {
            tileList = new List<Tile>();
            while (tileList.Count < m_skillData.targetNum)
            {
                if (activableTiles.Count == 0)
                {
                    break;
                }

                var tileIndex = UnityEngine.Random.Range(0, activableTiles.Count);
                var tile = activableTiles[tileIndex];
                activableTiles.Remove(tile);
                tileList.Add(tile);
            }
        }
        else
        {
            tileList = activableTiles;
        }

        var gameUI = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (gameUI != null)
        {
            gameUI.UpdateSkill(this);
            gameUI.UpdateGameGoal(TileKind.none, TileColorInfo.none);
            gameUI.UpdateStarRate();
        }

        return true;
    }
}
