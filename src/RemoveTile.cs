/*
 * Implements a destroy skill that selects tiles of the target kind, and also of the target color
 * unless that color is random. Up to targetNum of them are chosen at random without repeats and
 * returned in tileList. The wrapper and underlay lists stay null.
 */
using System.Collections.Generic;
using ElneFen.Data;
using UIManager_ = PelbeLor.Library.TMonoSingleton<UIManager>;

public class RemoveTile : Skill
{
    public RemoveTile(SkillData skillData) : base(skillData)
    {
    }

    public override AffectTo Target()
    {
        return AffectTo.TileNormal;
    }

    public override bool IsDestroySkill()
    {
        return true;
    }

    public override bool ActivateForAll(
        TileBoard tileBoard, out List<Tile> tileList, out List<TileWrapper> tileWrapper, out List<TileUnderlay> tileUnderlay)
    {
        tileList = null;
        tileWrapper = null;
        tileUnderlay = null;

        // Wrapper target kinds fail here with all outputs null.
        if (Tile.IsWrapperTileKind(m_skillData.targetTile) == true)
        {
            return false;
        }

        var candidates = new List<Tile>();
        foreach (Tile t in tileBoard.m_tiles)
        {
            if (t == null)
            {
                continue;
            }

            if (t.m_kind != m_skillData.targetTile)
            {
                continue;
            }

            // A random target color accepts tiles of any color.
            if (m_skillData.targetColor != TileColorInfo.random && m_skillData.targetColor != t.m_colorInfo)
            {
                continue;
            }

            candidates.Add(t);
        }

        // Zero or less takes every candidate. Otherwise picking stops at targetNum or when
        // candidates run out, and true is returned even for an empty list.
        if (m_skillData.targetNum > 0)
        {
            tileList = new List<Tile>();
            while (tileList.Count < m_skillData.targetNum)
            {
                if (candidates.Count == 0)
                {
                    break;
                }

                var tileIndex = UnityEngine.Random.Range(0, candidates.Count);
                var tile = candidates[tileIndex];
                candidates.Remove(tile);
                tileList.Add(tile);
            }
        }
        else
        {
            tileList = candidates;
        }

        var gameUI = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (gameUI != null)
        {
            gameUI.UpdateSkill(this);
        }
        return true;
    }
}
