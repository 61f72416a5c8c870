/*
 * Edits a stage spec's list of magic hat tiles through 28 tile buttons, each paired by index with
 * a text field holding that tile's probability. Initialize must run first: it finds the child
 * controls and hides the panel. InitPanel resets every slot to empty and "0", then fills slots in
 * order from the spec. SaveMagicHatTiles writes back each non-empty slot with its parsed
 * probability, or sets the list to null when every slot is empty. DisablePanel hides this panel
 * and shows the stage main view again.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using PelbeLor.Library;
using ProtoBuf;
using ProtoBufClientData;

public class EditorMagicBoxPanel : MonoBehaviour{
    /// <summary>
    /// Number of slot pairs; the child objects are looked up by the indices 0 to 27.
    /// </summary>
    private const int m_kItemMaxNum = 28;

    private List<TileButton> m_tilebuttonList;
    private List<InputField> m_inputFieldList;
    
    public void Initialize()
    {
        m_tilebuttonList = new List<TileButton>();
        m_inputFieldList = new List<InputField>();
        for (int i = 0; i < m_kItemMaxNum; i++)
        {
            // The two child names follow different patterns: buttons are "MagicTileButton (i)"
            // with a space and parentheses, while fields are "InputFieldi" with no separator.
            m_tilebuttonList.Add(transform.FindChild("MainPanel/MagicTileButton (" + i + ")").GetComponent<TileButton>());
            m_inputFieldList.Add(transform.FindChild("TextPanel/InputField" + i).GetComponent<InputField>());
        }
        gameObject.SetActive(false);
    }

    public void InitPanel(StageSpec sSpec)
    {
        for (int i = 0; i < m_kItemMaxNum; i++)
        {
            m_tilebuttonList[i].Initialzie(0, 0, false, EditorPanelType.kMagicBoxPanel);
            m_inputFieldList[i].text = "0";
        }
        // Entries go to consecutive slots starting at 0 in list order, so a saved list maps back
        // to the same slots it came from.
        int vIndex = 0;
        if (sSpec.MagicHatTileInfos != null)
        {
            foreach (var item in sSpec.MagicHatTileInfos)
            {
                m_tilebuttonList[vIndex].InitTileInfo(item, EditorPanelType.kMagicBoxPanel);
                m_inputFieldList[vIndex].text = item.probability.ToString();
                vIndex++;
            }
        }
    }

    public void SaveMagicHatTiles(StageSpec sSpec)
    {
        if (sSpec.MagicHatTileInfos == null)
            sSpec.MagicHatTileInfos = new List<TileInfo>();
        else
            sSpec.MagicHatTileInfos.Clear();

        bool isSave = false;
        for (int i = 0; i < m_kItemMaxNum; i++)
        {
            // Kind 0 marks an empty slot, and only filled slots are written back.
            if (m_tilebuttonList[i].m_tileInfo.kind != 0)
            {
                // int.Parse throws on text that is not an integer, leaving the spec's list partly
                // rebuilt.
                m_tilebuttonList[i].m_tileInfo.probability = int.Parse(m_inputFieldList[i].text);
                sSpec.MagicHatTileInfos.Add(m_tilebuttonList[i].m_tileInfo);
                isSave = true;
            }
        }

        // With no filled slot the list becomes null rather than empty.
        if (isSave == false)
        {
            sSpec.MagicHatTileInfos = null;
        }
    }

    public void DisablePanel()
    {
        this.gameObject.SetActive(false);
        TMonoSingleton<StageEditorManager>.Instance.StageMain.gameObject.SetActive(true);
    }
}
