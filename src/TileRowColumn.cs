/// <summary>
/// A board cell with the tile on it (null for an empty cell).
/// </summary>
public class TileRowColumn
{
    public Tile tile;
    public int row;
    public int column;

    public TileRowColumn(Tile tile, int row, int column)
    {
        this.tile = tile;
        this.row = row;
        this.column = column;
    }
}
