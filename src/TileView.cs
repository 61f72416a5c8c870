/*
 * An abstract base for tile visuals. It keeps the tile's cell, kind and color, and offers virtual
 * hooks whose default versions do nothing, so a subclass overrides only the ones it needs.
 * ShowEffectOnTile turns an effect name into an EffectType and shows that effect on this
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;
using PelbeLor.Library;

public abstract class TileView : MonoBehaviour
{
    public int row;
    public int column;

    public TileKind kind;
    public TileColorInfo colorinfo;
    
    public Animator m_animator;

    #region Abstract Methods

    /// <summary>
    /// Only stores the four values. An override that doesn't call this base version leaves them
    /// unset.
    /// </summary>
    public virtual void Initialize(TileKind kind, TileColorInfo color, int row, int column)
    {
        this.kind = kind;
        this.colorinfo = color;
        this.row = row;
        this.column = column;
 
    }

    #endregion // Abstract Methods

    #region Virtual Methods

    public virtual void SetOverlay(Sprite overlaySprite)
    {
        
    }
    
    /// <summary>
    /// 타일 색상 테두리 만들기
    /// </summary>
    public virtual void SetHighlight(bool set)
    {
    }

    public virtual void SetSprite(Sprite baseSprite)
    {
        
    }

    /// <summary>
    /// animator 결정하여 에니메이션 실행
    /// </summary>
    public virtual void SetSpriteFor(Tile tile)
    {
        
    }

    public virtual void SetSortingLayer(string sortingLayerName)
    {
        
    }
    
    public virtual void TurnOnEffect()
    {
        
    }

    public virtual void ShowPinkBoom()
    {
        
    }

    public virtual void SetCountdownText(int count, TileColorInfo color = TileColorInfo.none)
    {
        
    }

    public virtual void SetDestinationPosition()
    {
        
    }
    public virtual void FindNextPortal(int currentRow, int currentColumn, int destRow, int destColumn
        , List<RowColumn> foundDropline)
    {
        
    }
    

    public virtual void SetCount(int count)
    {
        
    }

    public virtual void Reset()
    {
        
    }

    public virtual void SetStartPosition(float y)
    {
        
    }
    #endregion // Virtual Methods

    public void ShowEffectOnTile(string effectName)
    {
        // Enum.Parse is case-sensitive and throws ArgumentException when the name matches no
        // EffectType member.
        EffectType effectType = (EffectType) System.Enum.Parse(typeof(EffectType), effectName);
        TMonoSingleton<EffectManager>.Instance.ShowEffect(effectType, transform);
    }
}
