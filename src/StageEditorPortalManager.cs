using UnityEngine;
using System.Collections.Generic;
using PelbeLor.Library;
using ProtoBufClientData;

/// <summary>
/// The portal pairs of the stage being edited. A pair is placed in two clicks, the In end and
/// then the Out end, and both ends share an id; each id has its own colour in the editor.
/// </summary>
public class StageEditorPortalManager : TMonoSingleton<StageEditorPortalManager>
{
    private static readonly Color[] m_kPortalColors =
    {
        Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta,
        new Color(1f, 0.5f, 0f), new Color(0.5f, 0f, 1f), new Color(0.5f, 0.25f, 0f), Color.gray,
    };

    private List<Portal> m_editorPortalList;
    public List<Portal> EditorPortalList { get { return m_editorPortalList; } }

    /// <summary>
    /// True while the next click places an In end.
    /// </summary>
    public bool IsInPortal { get; set; }

    /// <summary>
    /// The pair selected in the portal list, and the pair whose Out end is placed next.
    /// </summary>
    public int CurrentPortalId { get; set; }

    public override void Initialize()
    {
        m_editorPortalList = new List<Portal>();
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
    /// An In end starts a new pair with the next free id; an Out end closes the pair of
    /// CurrentPortalId. Returns the id, or -1 when the cell already holds an end of that type or
    /// the Out end would sit on its own In end.
    /// </summary>
    public int AddPortal(int row, int col, Portal.Type pType)
    {
        if (m_editorPortalList.Exists(x => x.IsLocatedIn(row, col) && x.PortalType == pType))
        {
            return -1;
        }

        int id;

        if (pType == Portal.Type.In)
        {
            id = 1;
            foreach (Portal portal in m_editorPortalList)
            {
                id = Mathf.Max(id, portal.ID + 1);
            }

            CurrentPortalId = id;
        }
        else
        {
            id = CurrentPortalId;

            if (m_editorPortalList.Exists(x => x.ID == id && x.IsLocatedIn(row, col)))
            {
                return -1;
            }
        }

        Portal newPortal = new Portal();
        newPortal.ID = id;
        newPortal.Row = row;
        newPortal.Column = col;
        newPortal.PortalType = pType;

        m_editorPortalList.Add(newPortal);

        return id;
    }

    /// <summary>
    /// Removes both ends of the pair.
    /// </summary>
    public void DeletePortal(int id)
    {
        m_editorPortalList.RemoveAll(x => x.ID == id);
    }

    public void ClearPortals()
    {
        m_editorPortalList.Clear();
        IsInPortal = true;
        CurrentPortalId = -1;
    }
}
