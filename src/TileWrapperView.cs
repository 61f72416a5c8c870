/*
 * Draws a cell's wrapper on the Foreground layer. An UpperlayerWrap gets a sprite chosen by its
 * count, and a Fence gets a fixed sprite.
 */
using UnityEngine;
using PelbeLor.Library;

public class TileWrapperView : MonoBehaviour
{
    public int m_row;
    public int m_column;
    public TileKind m_wrapperInfo;
    public int m_count;

    public SpriteRenderer m_baseSpriteRenderer;
    public SpriteRenderer m_overlaySpriteRenderer;
    public GameObject m_trailParticle;

    /// <summary>
    /// For any kind other than none, UpperlayerWrap or Fence, both renderers keep whatever state
    /// they had before.
    /// </summary>
    public void SetSprite(TileWrapper wrapper)
    {
        SetSortingLayer("Foreground");

        m_trailParticle.SetActive(false);

        if (wrapper.m_kind == TileKind.none)
        {
            m_baseSpriteRenderer.gameObject.SetActive(false);
        }
        else if (wrapper.m_kind == TileKind.UpperlayerWrap)
        {
            m_baseSpriteRenderer.gameObject.SetActive(true);
            m_overlaySpriteRenderer.gameObject.SetActive(false);
            // The sprite index is the count, so each DecreaseLife shows the next sprite.
            m_baseSpriteRenderer.sprite = TMonoSingleton<TileSpriteManager>.Instance.GetBaseSprite(wrapper.m_kind, TileColorInfo.none, wrapper.m_count);
        }
        else if(wrapper.m_kind == TileKind.Fence)
        {
            m_baseSpriteRenderer.gameObject.SetActive(true);
            m_overlaySpriteRenderer.gameObject.SetActive(false);
            // A Fence always uses sprite index 0, whatever its count.
            m_baseSpriteRenderer.sprite = TMonoSingleton<TileSpriteManager>.Instance.GetBaseSprite(wrapper.m_kind, TileColorInfo.none, 0);
        }
        else
        {
            
        }
    }

    public void SetSortingLayer(string sortingLayerName)
    {
        m_baseSpriteRenderer.sortingLayerName = sortingLayerName;
        m_baseSpriteRenderer.sortingLayerID = SortingLayer.NameToID(sortingLayerName);
    }
    
    public void TurnOnEffect()
    {
        m_trailParticle.SetActive(true);
    }
}
