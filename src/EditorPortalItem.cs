/*
 * A board cell in the portal editor that can show an In marker and an Out marker, each tinted with
 * its portal's color. Clicks alternate between placing an In and an Out portal, following the
 * IsInPortal flag on StageEditorPortalManager. AddPortal registers the cell and returns a portal
 * id, or -1 to stop. After an Out is placed, its id is added to the editor's portal list, and the
 * flag flips for the next click. SetPortalInfo loads a saved portal and the cell's position, and
 * DisableItem clears one marker.
 */
using UnityEngine;
using System;
using PelbeLor.Library;
using UnityEngine.UI;

public class EditorPortalItem : MonoBehaviour
{
    /// <summary>
    /// -1 means this cell has no portal of that type; the same holds for m_OutId.
    /// </summary>
    public int m_InId;
    public int m_OutId;
    private int m_row;
    private int m_col;
    private SpriteRenderer m_imgIn;
    private SpriteRenderer m_imgOut;

    public void Initialize()
    {
        m_imgIn = this.transform.FindChild("In").GetComponent<SpriteRenderer>();
        m_imgOut = this.transform.FindChild("Out").GetComponent<SpriteRenderer>();
        m_imgIn.gameObject.SetActive(false);
        m_imgOut.gameObject.SetActive(false);
        m_InId = -1;
        m_OutId = -1;
    }

    public void OnClickItem()
    {
        // The manager's flag, not this cell, decides which end is being placed.
        ProtoBufClientData.Portal.Type vType = TMonoSingleton<StageEditorPortalManager>.Instance.IsInPortal ? ProtoBufClientData.Portal.Type.In : ProtoBufClientData.Portal.Type.Out;

        int vRet = TMonoSingleton<StageEditorPortalManager>.Instance.AddPortal(m_row, m_col, vType);
		// On -1 nothing changes, not even the flag, so the next click tries the same portal type
		// again.
		if (vRet == -1)
			return;

        if (vType == ProtoBufClientData.Portal.Type.Out)
        {
            TMonoSingleton<StageEditorManager>.Instance.SetPortalWarnning("IN", false);
            // The coroutine runs on this component, so Unity stops it if this GameObject is
            // deactivated.
            StartCoroutine(TMonoSingleton<StageEditorManager>.Instance.StageMain.ActivePortal(false));

            TMonoSingleton<StageEditorManager>.Instance.AddPortalList(vRet);
            m_OutId = vRet;
        }
        else
        {
            TMonoSingleton<StageEditorManager>.Instance.SetPortalWarnning("Out", true);
            m_InId = vRet;
        }
        SetPortalImage(vType);
        // The flag flips only after a successful placement, so In and Out alternate.
        TMonoSingleton<StageEditorPortalManager>.Instance.IsInPortal = !TMonoSingleton<StageEditorPortalManager>.Instance.IsInPortal;

    }
    /// <summary>
    /// With the default portalID of -1, this only stores the id and leaves any shown marker as it
    /// is; the row and column are stored in every case.
    /// </summary>
    public void SetPortalInfo(int row, int col, int portalID = -1, ProtoBufClientData.Portal.Type pType = ProtoBufClientData.Portal.Type.In)
    {
        if (pType == ProtoBufClientData.Portal.Type.In)
        {
            m_InId = portalID;
        }
        else
        {
            m_OutId = portalID;
        }
        if (portalID != -1)
        {
            SetPortalImage(pType);
        }
        m_row = row;
        m_col = col;
    }

    public void SetPortalImage(ProtoBufClientData.Portal.Type pType)
    {
        if (pType == ProtoBufClientData.Portal.Type.In)
        {
            // The color comes from the id currently stored, so the id must be set before this is
            // called.
            m_imgIn.color = TMonoSingleton<StageEditorPortalManager>.Instance.GetPortalColor(m_InId);
            m_imgIn.gameObject.SetActive(true);
        }
        else
        {
            m_imgOut.color = TMonoSingleton<StageEditorPortalManager>.Instance.GetPortalColor(m_OutId);
            m_imgOut.gameObject.SetActive(true);
        }
    }

    public void DisableItem(ProtoBufClientData.Portal.Type pType)
    {
        if (pType == ProtoBufClientData.Portal.Type.In)
        {
            m_imgIn.gameObject.SetActive(false);
            m_InId = -1;
        }
        else
        {
            m_imgOut.gameObject.SetActive(false);
            m_OutId = -1;
        }
    }
}
