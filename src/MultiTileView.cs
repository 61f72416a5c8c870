/*
 * Draws one multi-cell object as a backboard sprite with eight piece renderers. SetPiece shows as
 * many pieces as remain, and SetPositionBetween centers the object between its two corner cells on
 * the board.
 */
using System;
using UnityEngine;
using DG.Tweening;
using PelbeLor.Library;

[System.Serializable]
public class MultiTileView : MonoBehaviour
{
    public SpriteRenderer m_spriteRenderer1;
    public SpriteRenderer m_spriteRenderer2;
    public SpriteRenderer m_spriteRenderer3;
    public SpriteRenderer m_spriteRenderer4;
    public SpriteRenderer m_spriteRenderer5;
    public SpriteRenderer m_spriteRenderer6;
    public SpriteRenderer m_spriteRenderer7;
    public SpriteRenderer m_spriteRenderer8;
    /// <summary>
    /// Gets the sprite chosen by kind and color from MultiTile.Initialize.
    /// </summary>
    public SpriteRenderer m_backboard;

    public void SetBackboardSprite(Sprite newSprite)
    {
        m_backboard.sprite = newSprite;
    }

    /// <summary>
    /// Renderer k is shown when remainCount is at least k. For example, 3 shows pieces 1 to 3 and
    /// hides 4 to 8; zero or less hides all of them, and more than 8 shows all eight.
    /// </summary>
    public void SetPiece(int remainCount)
    {
        if (remainCount < 1)
        {
            m_spriteRenderer1.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer1.gameObject.SetActive(true);
        }

        if (remainCount < 2)
        {
            m_spriteRenderer2.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer2.gameObject.SetActive(true);
        }

        if (remainCount < 3)
        {
            m_spriteRenderer3.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer3.gameObject.SetActive(true);
        }

        if (remainCount < 4)
        {
            m_spriteRenderer4.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer4.gameObject.SetActive(true);
        }

        if (remainCount < 5)
        {
            m_spriteRenderer5.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer5.gameObject.SetActive(true);
        }

        if (remainCount < 6)
        {
            m_spriteRenderer6.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer6.gameObject.SetActive(true);
        }

        if (remainCount < 7)
        {
            m_spriteRenderer7.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer7.gameObject.SetActive(true);
        }

        if (remainCount < 8)
        {
            m_spriteRenderer8.gameObject.SetActive(false);
        }
        else
        {
            m_spriteRenderer8.gameObject.SetActive(true);
        }
    }

    public void SetPositionBetween(
        int topLeftRow,
        int topLeftColumn,
        int bottomRightRow,
        int bottomRightColumn)
    {
        Vector3 topLeftPosition = TileUtility.RowColumnToPosition(
            GameManager.Instance.CurrentStageRow,
            GameManager.Instance.CurrentStageColumn,
            GameManager.Instance.CurrentStageWidth,
            GameManager.Instance.CurrentStageHeight,
            topLeftRow,
            topLeftColumn);

        Vector3 bottomRightPosition = TileUtility.RowColumnToPosition(
            GameManager.Instance.CurrentStageRow,
            GameManager.Instance.CurrentStageColumn,
            GameManager.Instance.CurrentStageWidth,
            GameManager.Instance.CurrentStageHeight,
            bottomRightRow,
            bottomRightColumn);

        // Averages the two corner positions and sets the world position, so corners at (0, 0) and
        // (100, -100) place the object at (50, -50).
        transform.position = (topLeftPosition + bottomRightPosition) * 0.5f;
    }
}
