/*
 * Places one floor tile per board cell by reusing this object's children, creating only the
 * missing ones, and hides the children for holes and any beyond the board.
 */
using System.Collections;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Draws the board's floor from pooled children, one per cell in row order; holes hide their
/// child.
/// </summary>
public class TileBackgroundView : MonoBehaviour
{
    public GameObject m_tileBackgroundPrefab;

    public void Refresh(TileBackground tileBackground)
    {
        // A board of 5 rows and 6 columns needs 30 children; none are ever destroyed, so a later,
        // smaller board reuses the first ones.
        int childCountToMake = tileBackground.Columns * tileBackground.Rows;
        while (transform.childCount < childCountToMake)
        {
            GameObject go = Instantiate(m_tileBackgroundPrefab);
            go.transform.SetParent(transform);
        }

        // Children are walked in sibling order while the loops go row by row, so cell (row,
        // column) takes child row*Columns+column; the loop above ensures MoveNext never runs out.
        IEnumerator iTor = transform.GetEnumerator();
        for (int row = 0; row < tileBackground.Rows; row++)
        {
            for (int column = 0; column < tileBackground.Columns; column++)
            {
                iTor.MoveNext();
                Transform childTransform = (Transform)iTor.Current;

                if (tileBackground.HasBackgroundAt(row, column) == false)
                {
                    childTransform.gameObject.SetActive(false);
                    continue;
                }

                childTransform.gameObject.SetActive(true);
                // Position uses GameManager's current stage sizes, not tileBackground, so both
                // must describe the same stage.
                childTransform.localPosition = TileUtility.RowColumnToPosition(
                    TMonoSingleton<GameManager>.Instance.CurrentStageRow,
                    TMonoSingleton<GameManager>.Instance.CurrentStageColumn,
                    TMonoSingleton<GameManager>.Instance.CurrentStageWidth,
                    TMonoSingleton<GameManager>.Instance.CurrentStageHeight,
                    row,
                    column);
            }
        }

        // Children left over from a bigger board are hidden.
        while (iTor.MoveNext())
        {
            Transform childTransform = (Transform)iTor.Current;
            childTransform.gameObject.SetActive(false);
        }
    }
}
