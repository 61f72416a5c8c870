using UnityEngine;

/// <summary>
/// Board geometry shared by the board views and the effects.
/// </summary>
public static class TileUtility
{
    /// <summary>
    /// Board-local position of a cell. The board is centred on its pivot; row 0 is the top row and
    /// rows grow downward, so a negative row is above the board (where new tiles start).
    /// </summary>
    public static Vector3 RowColumnToPosition(int stageRows, int stageColumns, int tileWidth, int tileHeight, int row, int column)
    {
        float x = (column - (stageColumns - 1) * 0.5f) * tileWidth;
        float y = ((stageRows - 1) * 0.5f - row) * tileHeight;
        return new Vector3(x, y, 0f);
    }

    /// <summary>
    /// A point for a curved flight between two positions: the midpoint pushed sideways by a random
    /// amount, so each trail bends differently.
    /// </summary>
    public static Vector3 GetRandomWaypoint(Vector3 from, Vector3 to)
    {
        Vector3 middle = (from + to) * 0.5f;
        Vector3 direction = to - from;
        Vector3 normal = new Vector3(direction.y, -direction.x, 0f).normalized;
        float offset = Random.Range(-150f, 150f);
        return middle + normal * offset;
    }
}
