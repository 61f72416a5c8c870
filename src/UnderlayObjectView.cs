/*
 * Shows an underlay object's sprite, centered between the cells at its two corners using the stage
 * size held by GameManager.
 */
using UnityEngine;
using PelbeLor.Library;

public class UnderlayObjectView : MonoBehaviour
{
    public Animator m_animator;

    public SpriteRenderer m_spriteRenderer;
    
    /// <summary>
    /// Fetches the animator and the child sprite renderer when they are unassigned, which
    /// UnderlayObject.Initialize relies on when it plays Idle.
    /// </summary>
    public void SetSprite(Sprite sprite)
    {
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }

        if (m_spriteRenderer == null)
        {
            m_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }

        m_spriteRenderer.sprite = sprite;
    }

    /// <summary>
    /// For example, corners (0, 0) and (1, 1) put the center midway between those two cell
    /// positions, the middle of a 2 × 2 block. Unlike the board views, this sets the world
    /// position.
    /// </summary>
    public void SetPositionBetween(int topLeftRow, int topLeftColumn, int bottomRightRow, int bottomRightColumn)
    {
        Vector3 topLeft = TileUtility.RowColumnToPosition(
            TMonoSingleton<GameManager>.Instance.CurrentStageRow
            , TMonoSingleton<GameManager>.Instance.CurrentStageColumn
            , TMonoSingleton<GameManager>.Instance.CurrentStageWidth
            , TMonoSingleton<GameManager>.Instance.CurrentStageHeight
            , topLeftRow
            , topLeftColumn
        );

        Vector3 bottomRight = TileUtility.RowColumnToPosition(
            TMonoSingleton<GameManager>.Instance.CurrentStageRow
            , TMonoSingleton<GameManager>.Instance.CurrentStageColumn
            , TMonoSingleton<GameManager>.Instance.CurrentStageWidth
            , TMonoSingleton<GameManager>.Instance.CurrentStageHeight
            , bottomRightRow
            , bottomRightColumn
        );

        transform.position = (topLeft + bottomRight) / 2;
    }

    /// <summary>
    /// Needs m_spriteRenderer, which SetSprite fetches when it is unassigned.
    /// </summary>
    public void SetSortingLayer(string sortingLayerName)
    {
        m_spriteRenderer.sortingLayerName = sortingLayerName;
        m_spriteRenderer.sortingLayerID = SortingLayer.NameToID(sortingLayerName);
    }
}
