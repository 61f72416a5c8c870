/*
 * Builds one toggle per selectable tile kind inside the MainPanel toggle group, so only one kind
 * can be on at a time. Initialize must run before initPanel, which instantiates the
 * EditorPrefabBox toggle prefab and lets StageEditorTypeBlock set up each entry.
 */
using UnityEngine;
using UnityEngine.UI;
using ProtoBufClientData;
using System.Collections.Generic;

public class EditorKindPanel : MonoBehaviour {

    private ToggleGroup m_kindGridToggleGroup;
    public List<Toggle> TypeToggleList;

    public void Initialize() {
        m_kindGridToggleGroup = transform.FindChild("MainPanel").GetComponent<ToggleGroup>();
        TypeToggleList = new List<Toggle>();
    }

    public void initPanel() {
        foreach (TileKind tKind in System.Enum.GetValues(typeof(TileKind))) {
            // StageEditor에서 선택 불가능한 Tile Kinder는 찍지 않습니다.
            if((int)tKind >= 99) continue; 

            GameObject go = Instantiate(FindObjectOfType<EditorPrefabBox>().TypeToggle);
            go.transform.SetParent(m_kindGridToggleGroup.transform, false);
            go.transform.localScale = Vector3.one;
            // initPanel appends to TypeToggleList without clearing it, so a second call adds
            // duplicate toggles.
            TypeToggleList.Add(go.GetComponent<Toggle>());
            StageEditorTypeBlock sTypeBlock = go.GetComponent<StageEditorTypeBlock>();
            sTypeBlock.Initialize(tKind);
            sTypeBlock.SetToggleGroup(m_kindGridToggleGroup);
        }
    }
}
