/*
 * One toggle in the portal list, tinted with its portal's color. Clicking it makes its id the
 * manager's current portal. Initialize must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using ProtoBufClientData;
using PelbeLor.Library;

public class EditorPortalListItem : MonoBehaviour
{
    public int PortalId;
    private Image m_buttonImage;

    public void Initialize(int id, ToggleGroup tGroup)
    {
        PortalId = id;
        m_buttonImage = GetComponent<Image>();
        m_buttonImage.color = TMonoSingleton<StageEditorPortalManager>.Instance.GetPortalColor(PortalId);
        // Joining the group keeps at most one list item on at a time.
        GetComponent<Toggle>().group = tGroup;
    }

    public void OnClickItem()
    {
        TMonoSingleton<StageEditorPortalManager>.Instance.CurrentPortalId = PortalId;
    }
}
