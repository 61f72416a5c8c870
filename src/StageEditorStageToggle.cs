using UnityEngine;
using UnityEngine.UI;
using BPProtocol;
using TMPro;

/// <summary>
/// One entry of a stage list (the StageToggle prefab): its number is its 1-based position in the
/// list of its stage type. Turning it on opens that stage in the editor.
/// </summary>
public class StageEditorStageToggle : MonoBehaviour
{
    private int m_stageNumber;
    private PlayType m_stageType;

    private Toggle m_stageToggle;
    public Toggle StageToggle { get { return m_stageToggle; } }

    public int StageNumber { get { return m_stageNumber; } }
    public PlayType StageType { get { return m_stageType; } }

    public void Initialize(int number, ToggleGroup tGroup, PlayType sType)
    {
        m_stageNumber = number;
        m_stageType = sType;
        gameObject.name = string.Format("Stage{0}", number);

        m_stageToggle = GetComponent<Toggle>();
        m_stageToggle.group = tGroup;

        transform.FindChild("Label").GetComponent<TextMeshProUGUI>().text = number.ToString();

        m_stageToggle.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// ChangeStage turns the toggle of the stage it opens on as well, so the stage already open is
    /// not opened again.
    /// </summary>
    public void OnValueChanged(bool isOn)
    {
        if (!isOn)
        {
            return;
        }

        StageEditorManager editor = StageEditorManager.Instance;

        if (editor.CurrentStageType == m_stageType && editor.CurrentStageNum == m_stageNumber)
        {
            return;
        }

        editor.SetCurrentStageType(m_stageType);
        editor.ChangeStage(m_stageNumber);
    }
}
