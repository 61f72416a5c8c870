/*
 * Keeps a pool of child objects under this board, one for each grid cell, and fills them from the
 * board's underlay data. Refresh grows the pool to Rows × Columns and walks the children in
 * sibling order alongside the row-major grid. It copies each underlay's data into that child's
 * TileUnderlayView and places the child using the current stage size held by GameManager. Pop
 * hands out any inactive child, or a new one, from the same pool.
 */
using UnityEngine;
using System.Collections;
using PelbeLor.Library;

public class TileUnderlayBoardView : MonoBehaviour {

    public GameObject m_tileWrapperPrefab;

    public void Refresh(TileBoard tileBoard)
    {
        // For example, a 9 × 8 board needs 72 children. Children left over from a larger earlier
        // board are kept, so the pool only ever grows.
        int childCountToMake = tileBoard.Columns * tileBoard.Rows;
        while (transform.childCount < childCountToMake)
        {
            GameObject go = Instantiate(m_tileWrapperPrefab);
            go.transform.SetParent(transform);
        }

        // Because children are walked in sibling order, the cell at row r and column c uses child
        // r × Columns + c. For example, row 2, column 3 on a 9-column board uses child 21.
        IEnumerator iTor = transform.GetEnumerator();
        for (int row = 0; row < tileBoard.Rows; row++)
        {
            for (int column = 0; column < tileBoard.Columns; column++)
            {
                // This always finds a child, because the loop above made at least Rows × Columns
                // of them.
                iTor.MoveNext();
                Transform childTransform = (Transform) iTor.Current;

                TileUnderlay tileUnderlay = tileBoard.GetTileUnderlayAt(row, column);
                // An empty cell still uses up its child, just hidden, so that every later cell
                // stays paired with the right child index.
                if (tileUnderlay == null)
                {
                    childTransform.gameObject.SetActive(false);
                    continue;
                }

                childTransform.gameObject.SetActive(true);
                // Stores the child on the underlay data, so code holding the data can reach the
                // object that shows it.
                tileUnderlay.m_linkedGameObject = childTransform.gameObject;

                {
                    TileUnderlayView tileUnderlayView
                        = childTransform.GetComponent<TileUnderlayView>();

                    // The fields copied below are what TileUnderlayView.Action and ActionReverse
                    // read later.
                    tileUnderlayView.SetSprite(tileUnderlay);

                    tileUnderlayView.m_row = tileUnderlay.m_row;
                    tileUnderlayView.m_column = tileUnderlay.m_column;
                    tileUnderlayView.m_underlayKind = tileUnderlay.m_kind;
                    tileUnderlayView.m_count = tileUnderlay.m_count;
                }

                childTransform.transform.localPosition
                    = TileUtility.RowColumnToPosition(
                            TMonoSingleton<GameManager>.Instance.CurrentStageRow
                            , TMonoSingleton<GameManager>.Instance.CurrentStageColumn
                            , TMonoSingleton<GameManager>.Instance.CurrentStageWidth
                            , TMonoSingleton<GameManager>.Instance.CurrentStageHeight
                            , row
                            , column
                            );
            }
        }

        // Hides any children past the grid, such as those left from a bigger board or made by Pop.
        while (iTor.MoveNext())
        {
            Transform childTransform = (Transform) iTor.Current;
            childTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reuses the first inactive child, which may be a hidden empty cell from Refresh, and keeps
    /// its old position and sprite. A new instance is made only when none is free.
    /// </summary>
    public GameObject Pop()
    {
        foreach (Transform childTransform in transform)
        {
            if (childTransform.gameObject.activeSelf == false)
            {
                childTransform.gameObject.SetActive(true);
                return childTransform.gameObject;
            }
        }

        GameObject go = Instantiate(m_tileWrapperPrefab);
        go.transform.SetParent(transform);
        go.SetActive(true);
        return go;
    }
}
