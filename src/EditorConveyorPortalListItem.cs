/*
 * One toggle in the conveyor portal list. It stores a portal id and colors itself with that
 * portal's color from StageEditorConveyorPortalManager. Clicking it makes that id the manager's
 * current portal.
 */
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;
public class EditorConveyorPortalListItem : MonoBehaviour {

    public int PortalId;
    private Image m_buttonImage;

    public void Initialize(int id, ToggleGroup tGroup) {
        PortalId = id;
        m_buttonImage = GetComponent<Image>();
        m_buttonImage.color = StageEditorConveyorPortalManager.Instance.GetPortalColor(PortalId);
        GetComponent<Toggle>().group = tGroup;
    }

    public void OnClickItem() {
        StageEditorConveyorPortalManager.Instance.CurrentPortalId = PortalId;
    }
}
