/// <summary>
/// Model of the board's floor: which cells are part of the board, read from the stage's kind
/// preset (a 0 byte is a hole).
/// </summary>
public class TileBackground
{
    private int m_rows;
    private int m_columns;
    private bool[] m_cells;

    public TileBackground(int rows, int columns)
    {
        m_rows = rows;
        m_columns = columns;
        m_cells = new bool[rows * columns];
    }

    public int Rows { get { return m_rows; } }
    public int Columns { get { return m_columns; } }

    public void Initialize(byte[] tileKindPreset)
    {
        for (int i = 0; i < m_cells.Length; i++)
        {
            m_cells[i] = tileKindPreset != null && i < tileKindPreset.Length && tileKindPreset[i] != (byte)TileKind.none;
        }
    }

    public bool HasBackgroundAt(int row, int column)
    {
        if (row < 0 || row >= m_rows || column < 0 || column >= m_columns)
        {
            return false;
        }

        return m_cells[row * m_columns + column];
    }
}
