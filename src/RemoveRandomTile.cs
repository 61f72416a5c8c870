/*
 * Implements a destroy skill that gathers every skill-targetable wrapper, tile and underlay on the
 * board into three lists. Each list stays null when nothing on that layer qualifies. When
 * targetNum is positive, it removes candidates at random from the three lists as one pool until
 * their combined size equals targetNum. At each step every remaining candidate has the same chance
 * of being removed, whatever its layer.
 */
using System.Collections.Generic;
using ElneFen.Data;
using UnityEngine;

public class RemoveRandomTile : Skill
{
    public RemoveRandomTile(SkillData skillData) : base(skillData)
    {
    }

    public override AffectTo Target()
    {
        return AffectTo.TileRandom;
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
        
        foreach (TileWrapper tw in tileBoard.m_tileWrappers)
        {
            if (tw == null)
            {
                continue;
            }

            if (Tile.IsTargetBySkill(tw.m_kind) == false)
            {
                continue;
            }

            if (tileWrapper == null)
            {
                tileWrapper = new List<TileWrapper>();
            }
            tileWrapper.Add(tw);
        }

        foreach (Tile tile in tileBoard.m_tiles)
        {
            if (tile == null)
            {
                continue;
            }

            if (tile.IsTargetBySkill() == false)
            {
                continue;
            }

            if (tileList == null)
            {
                tileList = new List<Tile>();
            }
            tileList.Add(tile);
        }
        foreach (TileUnderlay tu in tileBoard.m_tileUnderlays)
        {
            if (tu == null)
            {
                continue;
            }
            
            if (Tile.IsTargetBySkill(tu.m_kind) == false)
            {
                continue;
            }

            if (tileUnderlay == null)
            {
                tileUnderlay = new List<TileUnderlay>();
            }
            tileUnderlay.Add(tu);
        }

        // Returns false with all lists null when no layer had a candidate.
        if (tileList == null && tileUnderlay == null && tileWrapper == null)
        {
            return false;
        }

        var tileCount = tileList == null ? 0 : tileList.Count;
        var wrapperCount = tileWrapper == null ? 0 : tileWrapper.Count;
        var underlayCount = tileUnderlay == null ? 0 : tileUnderlay.Count;

        if (tileCount + wrapperCount + underlayCount == 0)
        {
            return false;
        }

        // If targetNum is zero or less, or the pool is no larger than targetNum, every candidate
        // is kept.
        if (m_skillData.targetNum > 0)
        {
            // Each round draws one index over the pooled count and removes that item from
            // whichever list the index falls in. Example: 3 tiles, 2 wrappers, 1 underlay and
            // targetNum 4. A roll of 4 lies in 3..4, so wrapper index 1 is removed, leaving 5, and
            // one more round brings the total to 4.
            while (m_skillData.targetNum < (tileCount + wrapperCount + underlayCount))
            {
                var rand = UnityEngine.Random.Range(0, (tileCount + wrapperCount + underlayCount));
                if (0 <= rand && rand < tileCount)
                {
                    tileList.RemoveAt(rand);
                    tileCount = tileList.Count;
                }
                else if (tileCount <= rand && rand < (tileCount + wrapperCount))
                {
                    tileWrapper.RemoveAt(rand - tileCount);
                    wrapperCount = tileWrapper.Count;
                }
                else
                {
                    tileUnderlay.RemoveAt(rand - tileCount - wrapperCount);
                    underlayCount = tileUnderlay.Count;
                }
            }
        }
        return true;
    }
}
