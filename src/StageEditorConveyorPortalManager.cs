using UnityEngine;
using System.Collections.Generic;
using PelbeLor.Library;
using ProtoBufClientData;

/// <summary>
/// The conveyor belt portal pairs of the stage being edited. A pair is two under-layer cells of
/// kind ConveyorBeltPortal whose count is id * 10 + side (0..3 right, left, up, down), the way the
/// game links them (GameManager.FindLinkedPortal). A pair is placed in a batch of two clicks that
/// StartBatching opens.
/// </summary>
public class StageEditorConveyorPortalManager : TMonoSingleton<StageEditorConveyorPortalManager>
{
    private const int m_kPortalEndCount = 2;

    // The count is a byte, so id * 10 + side stays below 256.
    private const int m_kMaxPortalId = 25;

    private static readonly Color[] m_kPortalColors =
    {
        Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta,
        new Color(1f, 0.5f, 0f), new Color(0.5f, 0f, 1f), new Color(0.5f, 0.25f, 0f), Color.gray,
    };

    private List<int> m_editorConveyorPortalList;
    public List<int> EditorConveyorPortalList { get { return m_editorConveyorPortalList; } }

    public int CurrentPortalId { get; set; }

    // Ends placed in the running batch, -1 when no batch runs.
    private int m_batchPlacedCount;
    public bool IsBatching { get { return m_batchPlacedCount >= 0; } }

    public override void Initialize()
    {
        m_editorConveyorPortalList = new List<int>();
        ClearPortals();
    }

    public override void Destroy()
    {
    }

    public Color GetPortalColor(int id)
    {
        if (id < 0)
        {
            return Color.white;
        }

        return m_kPortalColors[id % m_kPortalColors.Length];
    }

    /// <summary>
    /// Opens a batch for a new pair with the lowest free id. False while a batch runs or when every
    /// id is taken.
    /// </summary>
    public bool StartBatching()
    {
        if (IsBatching)
        {
            return false;
        }

        for (int id = 1; id <= m_kMaxPortalId; id++)
        {
            if (!m_editorConveyorPortalList.Contains(id))
            {
                CurrentPortalId = id;
                m_batchPlacedCount = 0;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts one end of the running batch and returns how many are placed (the second one closes
    /// the batch and lists the pair), or -1 when no batch runs.
    /// </summary>
    public int AddPortal()
    {
        if (!IsBatching)
        {
            return -1;
        }

        m_batchPlacedCount++;

        int placedCount = m_batchPlacedCount;

        if (placedCount == m_kPortalEndCount)
        {
            AddPortalId(CurrentPortalId);
            m_batchPlacedCount = -1;
        }

        return placedCount;
    }

    public void AddPortalId(int id)
    {
        if (!m_editorConveyorPortalList.Contains(id))
        {
            m_editorConveyorPortalList.Add(id);
        }
    }

    /// <summary>
    /// Removes the pair and empties its two cells on the under layer.
    /// </summary>
    public void DeletePortal(int id)
    {
        m_editorConveyorPortalList.Remove(id);

        foreach (TileButton button in TMonoSingleton<StageEditorManager>.Instance.StageMain.UnderTileBUttonList)
        {
            if (button.m_tileInfo.kind == (int)TileKind.ConveyorBeltPortal && button.m_tileInfo.count / 10 == id)
            {
                button.InitTileInfo(new TileInfo(0, 0, 0, 0), EditorPanelType.kUnderLayMainPanel);
            }
        }
    }

    public void ClearPortals()
    {
        m_editorConveyorPortalList.Clear();
        CurrentPortalId = -1;
        m_batchPlacedCount = -1;
    }
}
