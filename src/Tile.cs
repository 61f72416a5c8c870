using DG.Tweening;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Model of the piece on one board cell. Its view is the pooled object in m_linkedGameObject, set
/// by TileBoardView. m_count is the piece's number: remaining extra lives of a multi-life object,
/// the countdown of a time bomb, the direction of an item maker, the hit count of a generator, the
/// on/off of a lever or switch, and the group ID of a multi-tile piece.
/// </summary>
public class Tile
{
    #region Fields

    public int m_row;
    public int m_column;

    public TileKind m_kind;
    public TileColorInfo m_colorInfo;
    public int m_count;

    // Kind and colour before a cube combination turned the tile into a special
    public TileKind m_prevKind;
    public TileColorInfo m_prevColorInfo;

    public GameObject m_linkedGameObject;

    // Destruction bookkeeping of one move
    public bool waitForDestroy;
    public int destroySequence;
    public TileKind destroyedBy;
    public bool destroyByCube;
    public int cubeSequenceNum;
    public bool touchedByOtherItem;

    // Visit flag of TileBoard.CheckMatched; cleared by TileBoard.UncheckAllTiles
    public bool m_alreadyChecked;

    #endregion

    public Tile(TileKind kind, TileColorInfo colorInfo, int count, int row, int column)
    {
        m_kind = kind;
        m_colorInfo = colorInfo;
        m_count = count;
        m_row = row;
        m_column = column;
        m_prevKind = TileKind.none;
        m_prevColorInfo = TileColorInfo.none;
        destroyedBy = TileKind.none;
    }

    #region Static

    /// <summary>
    /// One of the six paintable colours.
    /// </summary>
    public static TileColorInfo GetRandomColor()
    {
        return (TileColorInfo)Random.Range((int)TileColorInfo.Red, (int)TileColorInfo.Purple + 1);
    }

    public static bool IsWrapperTileKind(TileKind kind)
    {
        return kind == TileKind.UpperlayerWrap || kind == TileKind.Fence;
    }

    public static bool IsMultiTile(TileKind kind)
    {
        return kind == TileKind.BigMultilayeredObject;
    }

    /// <summary>
    /// Obstacles a removing skill may hit, on any of the three layers.
    /// </summary>
    public static bool IsTargetBySkill(TileKind kind)
    {
        switch (kind)
        {
            case TileKind.Ice:
            case TileKind.MultilayeredHeavyObject:
            case TileKind.SinglelayeredHeavyObject:
            case TileKind.ColorLightObject:
            case TileKind.MultilayeredLightObject:
            case TileKind.DurableLightObject:
            case TileKind.NormalLightObject:
            case TileKind.MagicBox:
            case TileKind.obstacle_locationChanger:
            case TileKind.BigMultilayeredObject:
            case TileKind.UpperlayerWrap:
            case TileKind.Fence:
            case TileKind.UnderlayerBoard:
                return true;
        }

        return false;
    }

    #endregion

    #region Rules

    /// <summary>
    /// Coloured tiles that a tap matches with their same-coloured neighbours.
    /// </summary>
    public bool IsNormalTile()
    {
        return m_kind == TileKind.normal
            || m_kind == TileKind.normal_colorchanger
            || m_kind == TileKind.normal_timebomb
            || m_kind == TileKind.normal_locationChanger;
    }

    /// <summary>
    /// Specials: fired by a tap, by another special or by a booster.
    /// </summary>
    public bool IsItem()
    {
        switch (m_kind)
        {
            case TileKind.special_horizontal:
            case TileKind.special_vertical:
            case TileKind.special_cross:
            case TileKind.special_bomb:
            case TileKind.special_colorcube:
            case TileKind.special_supercube:
            case TileKind.special_bombcube:
            case TileKind.special_missilecube:
            case TileKind.special_superbomb:
            case TileKind.special_bombmissile:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Tiles that count in a match: normal tiles, and the specials that combine with each other.
    /// </summary>
    public bool CanMix()
    {
        return IsNormalTile()
            || m_kind == TileKind.special_horizontal
            || m_kind == TileKind.special_vertical
            || m_kind == TileKind.special_bomb
            || m_kind == TileKind.special_colorcube;
    }

    public bool CanTouchable()
    {
        return IsNormalTile() || IsItem() || m_kind == TileKind.MergeObject;
    }

    /// <summary>
    /// False for the pieces nothing destroys: the spawner and the collectible, which leaves only at
    /// the bottom of the board.
    /// </summary>
    public bool CanDestroy()
    {
        return m_kind != TileKind.none
            && m_kind != TileKind.etc_tileSpawner
            && m_kind != TileKind.DropObject;
    }

    public bool CanDestroyByColorCube(TileColorInfo colorInfo)
    {
        if (colorInfo == TileColorInfo.none || m_colorInfo != colorInfo)
        {
            return false;
        }

        if (IsItem())
        {
            return false;
        }

        return CanDestroy();
    }

    public bool CanColorChange()
    {
        return IsNormalTile();
    }

    /// <summary>
    /// Plain normal tiles, which skills, boosters and generators turn into other kinds.
    /// </summary>
    public bool CanTransformBySkill()
    {
        return m_kind == TileKind.normal;
    }

    public bool IsTargetBySkill()
    {
        return IsTargetBySkill(m_kind);
    }

    public bool CanShuffle()
    {
        return IsNormalTile() || IsItem();
    }

    public bool IsMultiTile()
    {
        return IsMultiTile(m_kind);
    }

    /// <summary>
    /// A multi-tile piece always takes its hits through its group; other layered objects while
    /// they have a count left.
    /// </summary>
    public bool HasMultiLife()
    {
        if (IsMultiTile())
        {
            return true;
        }

        if (m_kind == TileKind.MultilayeredHeavyObject
            || m_kind == TileKind.MultilayeredLightObject
            || m_kind == TileKind.DurableLightObject)
        {
            return m_count > 0;
        }

        return false;
    }

    public bool IsGenerator()
    {
        return m_kind == TileKind.BalloonMaker
            || m_kind == TileKind.WrapMaker
            || m_kind == TileKind.ObjectMaker
            || m_kind == TileKind.ItemMaker
            || m_kind == TileKind.IceMaker;
    }

    public bool IsSwitch()
    {
        return m_kind == TileKind.Lever || m_kind == TileKind.Switch;
    }

    /// <summary>
    /// A magic box turns into another tile instead of leaving the board.
    /// </summary>
    public bool IsSpawnAnotherTileAfterDestroy()
    {
        return m_kind == TileKind.MagicBox;
    }

    /// <summary>
    /// True when destroying the tile empties its cell, so the bubble over it and the floor under it
    /// break too.
    /// </summary>
    public bool IsDestroyBubbleToo()
    {
        return CanDestroy() && !HasMultiLife() && !IsSpawnAnotherTileAfterDestroy();
    }

    /// <summary>
    /// Obstacles are destroyed where they stand; only tiles that match slide into a new item.
    /// </summary>
    public bool IsDestroyWithoutMove()
    {
        return !(IsNormalTile() || IsItem() || m_kind == TileKind.MergeObject);
    }

    public bool CanMakeIce()
    {
        return m_kind == TileKind.Ice;
    }

    /// <summary>
    /// Merge objects show their own look when grouped, not the special highlight.
    /// </summary>
    public bool HasUniqueOverlay()
    {
        return m_kind == TileKind.MergeObject;
    }

    #endregion

    #region View

    public void SetOverlayOff()
    {
        if (m_linkedGameObject == null)
        {
            return;
        }

        TileView tileView = m_linkedGameObject.GetComponent<TileView>();
        if (tileView != null)
        {
            tileView.SetOverlay(null);
        }
    }

    /// <summary>
    /// Plays the break effect and hides the view, which returns it to the board view's pool. A
    /// tile the clear condition still needs sends a trail to its goal; asking the checker turns
    /// specials into their goal kind (a line missile becomes etc_missile), so callers read the kind
    /// before this.
    /// </summary>
    public void Destroy(DestroyBy destroyBy = DestroyBy.Default)
    {
        if (m_linkedGameObject == null)
        {
            return;
        }

        PlayDestroyFX();

        GameManager gameManager = TMonoSingleton<GameManager>.Instance;
        if (destroyBy == DestroyBy.Default
            && gameManager != null
            && gameManager.m_clearConditionChecker != null
            && gameManager.m_clearConditionChecker.NeedThisTile(this))
        {
            UIGame uiGame = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame) as UIGame;
            if (uiGame != null)
            {
                Vector3 targetPosition = uiGame.GetGoalImagePosition(m_kind, m_colorInfo);
                GameObject effect = TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.TrailParticle, m_linkedGameObject.transform);
                if (effect != null)
                {
                    Vector3 waypoint = TileUtility.GetRandomWaypoint(m_linkedGameObject.transform.position, targetPosition);
                    effect.transform.DOPath(new Vector3[] { waypoint, targetPosition }, 0.7f, PathType.CatmullRom, PathMode.Full3D, 10)
                        .SetEase(Ease.InOutQuart)
                        .OnComplete(() =>
                        {
                            effect.SendMessage("Disable");
                            uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
                            TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.GoalEffect, targetPosition);
                        });
                }
            }
        }

        m_linkedGameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the view at once, without effects or goal handling.
    /// </summary>
    public void DestroyImmediately()
    {
        if (m_linkedGameObject == null)
        {
            return;
        }

        DOTween.Kill(m_linkedGameObject.transform, false);
        m_linkedGameObject.SetActive(false);
    }

    public void PlayDestroyFX()
    {
        if (m_linkedGameObject == null)
        {
            return;
        }

        TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.NormalExplosion, m_linkedGameObject.transform);

        if (m_kind == TileKind.MagicBox)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.BlockMagicBox, false);
        }
        else if (m_kind == TileKind.MultilayeredHeavyObject || m_kind == TileKind.SinglelayeredHeavyObject)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.BlockPizza, false);
        }
        else if (m_kind == TileKind.DropObject)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.BlockJewel, false);
        }
    }

    #endregion
}
