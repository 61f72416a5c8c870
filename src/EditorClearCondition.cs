/*
 * Edits up to four clear conditions for a stage. Each condition pairs a tile button holding a kind
 * and color with an input field holding the required count. Initialize allocates the arrays, and
 * InitPanel must run next to create the buttons and find the fields. SetClearCondition loads a
 * spec into the slots and SaveClearCondition writes them back. HasClearCondition lets other code
 * reject choosing a kind and color that another slot already uses.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using ProtoBufClientData;

public class EditorClearCondition : MonoBehaviour {
    
    private const int m_kConditionMaxNum = 4;

    private TileButton[] m_buttons;
    private TMP_InputField[] m_inputfields; 
    private Transform m_gridPanel;

    public void Initialize() {
        m_gridPanel = transform.FindChild("MainPanel").GetComponent<Transform>();
        m_buttons = new TileButton[m_kConditionMaxNum];
        m_inputfields = new TMP_InputField[m_kConditionMaxNum];
    }

    public void InitPanel() {
        for(int i = 0; i < m_kConditionMaxNum; i++) {
            // The button prefab comes from the scene's EditorPrefabBox, and the fields are found
            // by name, InputField0 to InputField3, under TextPanel.
            GameObject go = Instantiate(FindObjectOfType<EditorPrefabBox>().TileButton);
            go.transform.SetParent(m_gridPanel, false);
            go.transform.localScale = new Vector3(0.385f, 0.385f, 1.0f);
            m_buttons[i] = go.GetComponent<TileButton>();
            m_buttons[i].Initialzie(0,0, false, EditorPanelType.kClearConditionPanel);
            m_inputfields[i] = transform.FindChild("TextPanel/InputField" + i).GetComponent<TMP_InputField>();
        }
    }

    public void SetClearCondition(StageSpec sSpec) {
        for(int i = 0; i < m_kConditionMaxNum; i++) {
            // Every slot is cleared to kind 0 with a count of "0" before anything is loaded.
            TileInfo tInfo = new TileInfo(0, 0, 0, 0);
            m_buttons[i].InitTileInfo(tInfo, EditorPanelType.kClearConditionPanel);
            m_inputfields[i].text = "0";
        }

        // Default init
        m_buttons[0].InitTileInfo(new TileInfo((int)TileKind.Trash, (int)TileColorInfo.Red, 0, 0), EditorPanelType.kClearConditionPanel);
        m_inputfields[0].text = "10";

        if(sSpec != null) {
            int index = 0;
            foreach(KeyValuePair<int, int> clearCondition in sSpec.ClearCondition.m_clearConditionDictionary) {
                // ClearCondition splits each dictionary key into a kind and a color, and entries
                // fill the slots in dictionary order.
                TileInfo tInfo = new TileInfo(ClearCondition.GetKind(clearCondition.Key), ClearCondition.GetColorInfo(clearCondition.Key), 0, 0);
                m_buttons[index].InitTileInfo(tInfo, EditorPanelType.kClearConditionPanel);
                m_inputfields[index].text = clearCondition.Value.ToString();
                index++;
            }
        }
    }

    public bool SaveClearCondition(StageSpec sSpec) {
        // The spec's conditions are cleared first, so a false return leaves only the conditions
        // added before the failing slot.
        sSpec.ClearCondition.Clear();
        bool isClearCondition = false;

        for(int i = 0; i < m_kConditionMaxNum; i++) {
            if(m_buttons[i].m_tileInfo.kind != (int)TileKind.none) {
                // A slot with a kind but a count of 0 fails the whole save, while empty-kind slots
                // are skipped. The method returns true only if at least one condition was added,
                // and int.Parse throws on non-numeric text.
                if(int.Parse(m_inputfields[i].text) != 0) {
                    sSpec.AddClearCondition((TileKind)m_buttons[i].m_tileInfo.kind, (TileColorInfo)m_buttons[i].m_tileInfo.color, int.Parse(m_inputfields[i].text));
                    isClearCondition = true;
                }
                else {
                    return false;
                }
            }
        }
        return isClearCondition;
    }

    public void SetInputfieldNavi() {
        for(int i = 0; i < m_kConditionMaxNum; i++) {
            StageEditorManager.Instance.InputFieldNavi.AddSelectTablList(m_inputfields[i].gameObject);
        }
    }

    /// <summary>
    /// Returns true when a slot already holds this kind and color, unless that slot is the clicked
    /// button itself. Only the first matching slot is checked.
    /// </summary>
    public bool HasClearCondition(TileKind tKind, TileColorInfo tColorInfo, TileButton clickedButton) {
        for(int i = 0; i < m_kConditionMaxNum; i++) {
            if(m_buttons[i].m_tileInfo.kind == (int)tKind && m_buttons[i].m_tileInfo.color == (int)tColorInfo) {
                if(clickedButton == m_buttons[i]) {
                    return false;
                }
                return true;
            }
        }
        return false;
    }
}
