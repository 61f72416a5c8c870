/*
 * Implements a destroy skill aimed at wrappers. Only wrapper target kinds are accepted, and
 * candidates are wrappers whose kind equals the target. Up to targetNum of them are picked at
 * random without repeats into tileWrapper. Color is not checked, and the tile and underlay lists
 * stay null.
 */
using System.Collections.Generic;
using ElneFen.Data;
using UiManager_ = PelbeLor.Library.TMonoSingleton<UIManager>;

public class RemoveWrapper : Skill
{
    public RemoveWrapper(SkillData skillData) : base(skillData)
    {
    }

    public override AffectTo Target()
    {
        return AffectTo.TileWrapper;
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
        
        if (Tile.IsWrapperTileKind(m_skillData.targetTile) == false)
        {
            return false;
        }

        var candidates = new List<TileWrapper>();
        foreach (TileWrapper tw in tileBoard.m_tileWrappers)
        {
            if (tw == null)
            {
                continue;
            }

            if (tw.m_kind != m_skillData.targetTile)
            {
                continue;
            }

            candidates.Add(tw);
        }

        // Zero or less returns every matching wrapper. A short pool gives fewer than targetNum,
        // still with a true result.
        if (m_skillData.targetNum > 0)
        {
            tileWrapper = new List<TileWrapper>();
            while (tileWrapper.Count < m_skillData.targetNum)
            {
                if (candidates.Count == 0)
                {
                    break;
                }

                var tileIndex = UnityEngine.Random.Range(0, candidates.Count);
                var tile = candidates[tileIndex];
                candidates.Remove(tile);
                tileWrapper.Add(tile);
            }
        }
        else
        {
            tileWrapper = candidates;
        }

        // The skill gauge is refreshed even when no wrapper was chosen.
        var gameUI = (UIGame)UiManager_.Instance.GetUI(UIType.kGame);
        if (gameUI != null)
        {
            gameUI.UpdateSkill(this);
        }

        return true;
    }
}
