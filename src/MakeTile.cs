/*
 * Implements a skill that turns board tiles into another kind, usually a special block.
 * ActivateForAll makes all data changes at once. It gathers transformable tiles, picks up to
 * targetNum of them at random, credits the clear condition for what they were, and rewrites their
 * kind and color. ActivateStartSkill calls it first, then plays the animation and trails. It
 * refreshes each tile's sprite only after the trails land, so the board data is already changed
 * while the visuals catch up.
 */
using System.Collections;
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;
using LogicDataManager_ = PelbeLor.Library.TMonoSingleton<LogicDataManager>;
using UIManager_ = PelbeLor.Library.TMonoSingleton<UIManager>;
using EffectManager_ = PelbeLor.Library.TMonoSingleton<EffectManager>;
using GameManager_ = PelbeLor.Library.TMonoSingleton<GameManager>;
using UnityEngine;

public class MakeTile : Skill
{
    public MakeTile(SkillData skillData) : base(skillData)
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
        tileList = null;
        tileWrapper = null;
        tileUnderlay = null;

        // These target kinds are rejected: the skill reports failure and all out lists stay null.
        if (Tile.IsWrapperTileKind(m_skillData.targetTile) == true
            || m_skillData.targetTile == TileKind.BigMultilayeredObject)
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

            if (t.CanTransformBySkill() == false)
            {
                continue;
            }
            // 목표 타일은 제외
            if (m_skillData.targetTile == TileKind.normal &&
                m_skillData.targetColor == t.m_colorInfo)
            {
                continue;
            }

            activableTiles.Add(t);
        }

        // Picks without replacement, since each pick removes the tile from the pool, so no tile is
        // chosen twice. Fewer than targetNum are returned when the pool runs out. A targetNum of
        // zero or less selects every candidate.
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

        foreach (var tile in tileList)
        {
            // Runs before the kind and color are overwritten, so the clear condition is credited
            // with the tile's old kind and color as if it had been matched.
            if (GameManager_.Instance.m_clearConditionChecker.NeedThisTile(tile) == true)
            {
                GameManager.Instance.m_clearConditionChecker.AddMatchedTile(
                    tile.m_kind, tile.m_colorInfo, 1);
            }

            if (m_skillData.targetTile == TileKind.etc_missile)
            {
                // Equal chance of a horizontal or a vertical line block; both are made colorless.
                var rand = UnityEngine.Random.Range(0, 2);
                if (rand == 0)
                {
                    tile.m_kind = TileKind.special_horizontal;
                }
                else
                {
                    tile.m_kind = TileKind.special_vertical;
                }

                tile.m_colorInfo = TileColorInfo.none;
            }
            else if (m_skillData.targetTile == TileKind.special_bomb)
            {
                tile.m_kind = TileKind.special_bomb;
                tile.m_colorInfo = TileColorInfo.none;
            }
            else if (m_skillData.targetTile == TileKind.etc_randomSpecial)
            {
                // Roll 0–99: 0–24 gives horizontal, 25–49 vertical, 50–94 bomb, 95–99 color cube.
                // That is 25, 25, 45 and 5 percent.
                var rand = UnityEngine.Random.Range(0, 100);
                if (0 <= rand && rand < 25)
                {
                    tile.m_kind = TileKind.special_horizontal;
                    tile.m_colorInfo = TileColorInfo.none;
                }
                else if (25 <= rand && rand < 50)
                {
                    tile.m_kind = TileKind.special_vertical;
                    tile.m_colorInfo = TileColorInfo.none;
                }
                else if (50 <= rand && rand < 95)
                {
                    tile.m_kind = TileKind.special_bomb;
                    tile.m_colorInfo = TileColorInfo.none;
                }
                else
                {
                    tile.m_kind = TileKind.special_colorcube;
                    GameManager_.Instance.GetRandomColorBasedOnSpawnableInfo(out tile.m_colorInfo);
                }
            }
            else
            {
                tile.m_kind = m_skillData.targetTile;
                tile.m_colorInfo = m_skillData.targetColor;

                // A random target color is resolved per tile. Color cubes draw from the game
                // manager's spawnable colors; other kinds draw from the current stage's colors for
                // that kind.
                if (tile.m_colorInfo == TileColorInfo.random)
                {
                    if (tile.m_kind == TileKind.special_colorcube)
                    {
                        GameManager_.Instance.GetRandomColorBasedOnSpawnableInfo(out tile.m_colorInfo);
                    }
                    else
                    {
                        GameManager_.Instance.CurrentStage.GetRandomColorBasedOnSpawnableInfo(tile.m_kind, out tile.m_colorInfo);
                    }
                }
            }
        }

        var gameUI = (UIGame)UIManager_.Instance.GetUI(UIType.kGame);
        if (gameUI != null)
        {
            gameUI.UpdateSkill(this);
        }

        // Returns true even when no tile was chosen, so callers get an empty list rather than a
        // failure.
        return true;
    }
    
    public override IEnumerator ActivateStartSkill()
    {
        List<Tile> tileList;
        List<TileWrapper> wrapperList;
        List<TileUnderlay> underlayList;
        
        // On failure no tile has been changed and no animation plays.
        if (ActivateForAll(GameManager_.Instance.m_tileBoard, out tileList, out wrapperList, out underlayList) == false)
        {
            yield break;
        }

        GameManager_.Instance.PlayCharacterAnimation(AnimatorHash.Use);
        EffectManager_.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);

        yield return Yielders.WaitForSeconds(1.6500001f);

        GameManager_.Instance.ShootCharacterToTiles(tileList, null, null);

        // Matches the 0.5-second trail tween, so sprites swap as the trails arrive.
        yield return Yielders.WaitForSeconds(0.5f);

        foreach (var tile in tileList)
        {
            tile.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(tile);
            EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, tile.m_linkedGameObject.transform);
        }

        var gameUI = (UIGame)UIManager_.Instance.GetUI(UIType.kGame);
        if (gameUI != null)
        {
            gameUI.UpdateGameGoal(TileKind.none, TileColorInfo.none);
        }
    }
}
