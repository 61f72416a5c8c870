/*
 * Models one object that covers several board cells and is cleared piece by piece. Its ID, piece
 * count and corner cells live in a protobuf message that the properties read and write, while a
 * color and a view GameObject are kept beside it. Initialize creates the view from a prefab the
 * first time and reactivates it later, then applies the current color, count and corners.
 * DecreaseCount removes one piece, updates the view, and flies a toast toward the goal UI. Destroy
 * plays the explosion and only deactivates the view, so Initialize can reuse it.
 */
using DG.Tweening;
using PelbeLor.Library;
using System;
using UnityEngine;

[System.Serializable]
public class MultiTile
{
    /// <summary>
    /// Every property reads or writes through this message, and ProtoBufData returns this same
    /// instance.
    /// </summary>
    ProtoBufClientData.MultiTile m_protoBufData;

    /// <summary>
    /// Chooses the backboard sprite and the goal icon that toasts fly to; ResetColor sets it to
    /// none.
    /// </summary>
    TileColorInfo Color;

    /// <summary>
    /// Excluded from serialization because it refers to a live scene object.
    /// </summary>
    [NonSerialized]
    public GameObject m_linkedGameObject;

    MultiTileView m_linkedMultiTileView;

    public MultiTile()
    {
        m_protoBufData = new ProtoBufClientData.MultiTile();
    }

    public int ID
    {
        get
        {
            return m_protoBufData.ID;
        }
        set
        {
            m_protoBufData.ID = value;
        }
    }

    public int Count
    {
        get
        {
            return m_protoBufData.Count;
        }
        set
        {
            m_protoBufData.Count = value;
        }
    }

    public int TopLeftRow
    {
        get
        {
            return m_protoBufData.TopLeftRow;
        }
        set
        {
            m_protoBufData.TopLeftRow = value;
        }
    }
    public int TopLeftColumn
    {
        get
        {
            return m_protoBufData.TopLeftColumn;
        }
        set
        {
            m_protoBufData.TopLeftColumn = value;
        }
    }

    public int BottomRightRow
    {
        get
        {
            return m_protoBufData.BottomRightRow;
        }
        set
        {
            m_protoBufData.BottomRightRow = value;
        }
    }
    public int BottomRightColumn
    {
        get
        {
            return m_protoBufData.BottomRightColumn;
        }
        set
        {
            m_protoBufData.BottomRightColumn = value;
        }
    }

    public ProtoBufClientData.MultiTile ProtoBufData
    {
        get
        {
            return m_protoBufData;
        }
    }

    public TileColorInfo GetColor()
    {
        return Color;
    }

    public void ResetColor()
    {
        Color = TileColorInfo.none;
    }

    public void SetColor(TileColorInfo color)
    {
        Color = color;
    }

    public Sprite GetSpriteForThisTile(Tile tile)
    {
        return TileSpriteManager.Instance.GetBaseSprite(tile.m_kind, tile.m_colorInfo);
    }

    public bool IsInitialized()
    {
        return (m_linkedGameObject != null);
    }

    /// <summary>
    /// Runs on every SetSpriteFor for a multi-tile kind. Both branches apply the current Color,
    /// Count and corners, so those must be set before this call.
    /// </summary>
    public void Initialize(TileKind kind)
    {
        if (m_linkedGameObject == null)
        {
            m_linkedGameObject = GameObject.Instantiate(ResourceManager.Instance.Load<GameObject>("Prefabs/MultiTileObject"));
            m_linkedMultiTileView = m_linkedGameObject.GetComponent<MultiTileView>();
            m_linkedMultiTileView.SetBackboardSprite(TileSpriteManager.Instance.GetBaseSprite(kind, Color));
            m_linkedMultiTileView.SetPiece(Count);
            m_linkedMultiTileView.SetPositionBetween(TopLeftRow, TopLeftColumn, BottomRightRow, BottomRightColumn);
        }
        else
        {
            m_linkedGameObject.gameObject.SetActive(true);
            m_linkedMultiTileView.SetBackboardSprite(TileSpriteManager.Instance.GetBaseSprite(kind, Color));
            m_linkedMultiTileView.SetPiece(Count);
            m_linkedMultiTileView.SetPositionBetween(TopLeftRow, TopLeftColumn, BottomRightRow, BottomRightColumn);
        }
    }

    /// <summary>
    /// Requires Initialize to have run, since it uses the linked view. It returns false once Count
    /// reaches zero or less; for example, Count 1 becomes 0 and the call returns false.
    /// </summary>
    public bool DecreaseCount(Tile damagedTile)
    {
        Count--;
        m_linkedMultiTileView.SetPiece(Count);

        // ShowEffect
        EffectManager.Instance.ShowEffect(EffectType.BigMultilayeredObjectDecrease, damagedTile.m_linkedGameObject.transform);


        // Fly toast to goal
        UIGame gameUI = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        // A missing game UI gives Vector3.zero, and a zero target skips the whole toast, so gameUI
        // is non-null inside the completion callback.
        Vector3 targetPosition = (gameUI == null ? Vector3.zero : gameUI.GetGoalImagePosition(TileKind.BigMultilayeredObject, Color));

        if (targetPosition != Vector3.zero)
        {
            GameObject flyToast = EffectManager.Instance.ShowEffect(EffectType.BigMultilayeredObjectFlying, m_linkedGameObject.transform);
            Vector3 randomWaypoint = TileUtility.GetRandomWaypoint(m_linkedGameObject.transform.position, targetPosition);

            // set direction
            if (flyToast != null)
            {
                // The rotation uses the count after the decrease: 7 gives -45 degrees and 0 gives
                // -360 degrees.
                flyToast.transform.rotation = Quaternion.Euler(0.0f, 0.0f, (float)(Count - 8) * 45);
            }

            // Sound
            SoundManager.Instance.PlayFX(SoundType.BlockPizza, false);

            if (flyToast != null)
            {
                // Stops any tweens already on the toast, then moves it along a curve through a
                // random waypoint to the goal over 0.5 s after the delay. On completion, it
                // disables the toast, refreshes the goal UI and shows the goal effect there.
                flyToast.transform.DOKill(false);
                flyToast.transform
                    .DOPath(new Vector3[] { randomWaypoint, targetPosition }, 0.5f, PathType.CatmullRom, PathMode.Full3D, 10)
                    .SetDelay(0.5833333f)
                    .SetEase(Ease.InOutQuart)
                    .OnComplete(() =>
                    {
                        flyToast.SendMessage("Disable");

                        gameUI.UpdateGameGoal(TileKind.none);

                        EffectManager.Instance.ShowEffect(EffectType.GoalEffect, targetPosition);
                    });
            }
        }

        if (Count <= 0)
        {
            return false;
        }
        return true;
    }

    public void Destroy()
    {
        // Does nothing for an object that was never initialized.
        if (m_linkedGameObject == null)
        {
            return;
        }

        SoundManager.Instance.PlayFX(SoundType.BlockPizzaBase, false);

        EffectManager.Instance.ShowEffect(EffectType.BigMultilayeredObjectExplosion, m_linkedGameObject.transform);

        m_linkedGameObject.gameObject.SetActive(false);
    }
}
