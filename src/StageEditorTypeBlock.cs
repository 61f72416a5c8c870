using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One toggle of the kind panel (the TypeToggle prefab): turning it on makes its tile kind the
/// kind of the editor's current tile.
/// </summary>
public class StageEditorTypeBlock : MonoBehaviour
{
    private TileKind m_tileKind;
    public TileKind TileKind { get { return m_tileKind; } }

    private Toggle m_toggle;

    public void Initialize(TileKind tKind)
    {
        m_tileKind = tKind;
        m_toggle = GetComponent<Toggle>();
        gameObject.name = tKind.ToString();

        transform.FindChild("Label").GetComponent<TextMeshProUGUI>().text = string.Format("{0} {1}", (int)tKind, tKind);

        m_toggle.onValueChanged.AddListener(OnValueChanged);
    }

    public void SetToggleGroup(ToggleGroup tGroup)
    {
        m_toggle.group = tGroup;
    }

    /// <summary>
    /// Keys W/A/S/D and SetCurrentTileEvent turn toggles on, so the kind follows them too.
    /// </summary>
    public void OnValueChanged(bool isOn)
    {
        if (isOn)
        {
            StageEditorManager.Instance.SetCurrentTileKind(m_tileKind);
        }
    }
}
