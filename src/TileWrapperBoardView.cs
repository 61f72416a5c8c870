/*
 * Pools one child per grid cell for the wrapper layer and fills them from the board's TileWrapper
 * data, the same way the underlay board does. Refresh grows the pool, pairs children with cells in
 * row-major sibling order, links each wrapper to its object, fills its view and places it using
 * the stage size from GameManager. Pop reuses an inactive child or makes a new one.
 */
using UnityEngine;
using System.Collections;
using PelbeLor.Library;

public class TileWrapperBoardView : MonoBehaviour {

    public GameObject m_tileWrapperPrefab;

    public void Refresh(TileBoard tileBoard)
    {
        // For example, a 7 × 7 board needs 49 children. Extra children are never destroyed.
        int childCountToMake = tileBoard.Columns * tileBoard.Rows;
        while (transform.childCount < childCountToMake)
        {
            GameObject go = Instantiate(m_tileWrapperPrefab);
            go.transform.SetParent(transform);
        }

        // In sibling order, cell (r, c) uses child r × Columns + c. For example, (1, 2) on a
        // 7-column board uses child 9.
        IEnumerator iTor = transform.GetEnumerator();
        for (int row = 0; row < tileBoard.Rows; row++)
        {
            for (int column = 0; column < tileBoard.Columns; column++)
            {
                // This always advances, since the loop above made at least Rows × Columns
                // children.
                iTor.MoveNext();
                Transform childTransform = (Transform) iTor.Current;

                TileWrapper tileWrapper = tileBoard.GetTileWrapperAt(row, column);
                // An empty cell still takes its child so that later cells keep their index.
                if (tileWrapper == null)
                {
                    childTransform.gameObject.SetActive(false);
                    continue;
                }

                childTransform.gameObject.SetActive(true);
                // This link is what TileWrapper.Destroy and DecreaseLife use to reach the view,
                // and both do nothing visual while it is null.
                tileWrapper.m_linkedGameObject = childTransform.gameObject;

                {
                    TileWrapperView tileWrapperView = childTransform.GetComponent<TileWrapperView>();
                    // SetSprite reads the wrapper directly. The copied fields below are not used
                    // for the sprite.
                    tileWrapperView.SetSprite(tileWrapper);
                    tileWrapperView.m_row = tileWrapper.m_row;
                    tileWrapperView.m_column = tileWrapper.m_column;
                    tileWrapperView.m_wrapperInfo = tileWrapper.m_kind;
                    tileWrapperView.m_count = tileWrapper.m_count;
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

        // Hides children past the grid, left over from a bigger board or from Pop.
        while (iTor.MoveNext())
        {
            Transform childTransform = (Transform) iTor.Current;
            childTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A reused child keeps the position and sprite it last had. A new instance is made only when
    /// no child is inactive.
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
