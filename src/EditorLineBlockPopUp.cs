/*
 * A popup that edits, for each board column, which of nine next-block slots may spawn in that
 * column. It keeps the choices in a column-to-index dictionary that SaveLineSpawn writes to a
 * stage spec. InitPanel takes the spec's dictionary and refreshes the preview sprites from the
 * next-block panel. Open loads one column into the toggles, and both close paths store the toggles
 * back through OnChangeValuse. A column with no entry means every slot may spawn there.
 */
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;
using System.Collections.Generic;
using TMPro;
using ProtoBufClientData;
using BPProtocol;
public class EditorLineBlockPopUp : MonoBehaviour {

    private const int m_kItemMaxNum = 9;
    private const float m_kPosXStep = 0f;
    /// <summary>
    /// A fixed local Y for the popup; only X follows the position passed to Open.
    /// </summary>
    private float m_kInitPosY = 175.0f;

    private List<Toggle> m_toggleList;
    private int m_currentCol;
    private TextMeshProUGUI m_title;
    private List<TileButton> m_nextBlockList;
    private List<SpriteRenderer> m_baseSpirteRendererList;
    private List<SpriteRenderer> m_overlaySpirteRendererList;
    private Dictionary<int, List<int>> m_lineDict;

    private StageSpec m_currentSpec;

    public void Initialize() {
        m_toggleList = new List<Toggle>();
        m_baseSpirteRendererList = new List<SpriteRenderer>();
        m_overlaySpirteRendererList = new List<SpriteRenderer>();
        m_lineDict = new Dictionary<int, List<int>>();

        m_title = transform.FindChild("TitleButton/Title").GetComponent<TextMeshProUGUI>();

        for(int i = 0; i < m_kItemMaxNum; i++) {
            m_toggleList.Add(transform.FindChild("MainPanel/TileButton" + i).GetComponent<Toggle>());
            m_baseSpirteRendererList.Add(m_toggleList[i].transform.FindChild("Base").GetComponent<SpriteRenderer>());
            m_overlaySpirteRendererList.Add(m_toggleList[i].transform.FindChild("Overlay").GetComponent<SpriteRenderer>());
        }
        gameObject.SetActive(false);
    }

    public void InitPanel(StageSpec sSpec) {
        m_currentSpec = sSpec;
        // Reset to null first, so a spec without a dictionary doesn't keep columns from a
        // previously loaded spec.
        m_lineDict = null;
        if(m_currentSpec.SpawnableTileInfoIndexByColumn != null) {
            m_lineDict = BPUtillity.CopyData<Dictionary<int, List<int>>>(m_currentSpec.SpawnableTileInfoIndexByColumn);
        }
        UpdateLineTiles();
    }

    public void UpdateLineTiles() {
        int index = 0;
        // Previews copy the base and overlay sprites of each next-block button by position. Call
        // this again whenever the next blocks change.
        m_nextBlockList = StageEditorManager.Instance.NextBlockPanel.NextBlockList;
        foreach (TileButton button in m_nextBlockList) {
            m_baseSpirteRendererList[index].sprite = button.m_tileView.m_baseSpriteRenderer.sprite;
            m_overlaySpirteRendererList[index].sprite = button.m_tileView.m_overlaySpriteRenderer.sprite;
            index++;
        }
    }

    public void Open(int colNum, Vector3 pos) {
        // Opening while already shown is ignored, so the current column is kept until the popup
        // closes.
        if(gameObject.activeSelf) return;
        m_currentCol = colNum;
        m_title.text = colNum + " Column";
        
        transform.localPosition = new Vector3(pos.x, m_kInitPosY, 0);

        List<int> colList = null;
        // Stored indices skip empty next blocks, as OnChangeValuse counts them; for example, with
        // slot 1 empty, stored index 1 maps to toggle 2.
        if(m_lineDict != null && m_lineDict.TryGetValue(colNum, out colList)) {
            for(int i = 0; i < m_kItemMaxNum; i++) {
                m_toggleList[i].isOn = false;
            }
            int checkNext = 0;
            if(colList != null) {
                for(int i = 0; i < m_kItemMaxNum; i++) {
                    if(m_nextBlockList[i].m_tileInfo.kind != (int)TileKind.none) {
                        m_toggleList[i].isOn = colList.Contains(checkNext);
                        checkNext++;
                    }
                }
            }
        }
        else {
            // A column missing from the dictionary shows all nine toggles on, matching "every slot
            // allowed".
            for(int i = 0; i < m_kItemMaxNum; i++) {
                m_toggleList[i].isOn = true;
            }
        }
        gameObject.SetActive(true);
    }


    /// <summary>
    /// Stores the toggles and also disables the stage main panel toggles, which CloseByToggle does
    /// not do.
    /// </summary>
    public void OnClose() {
        OnChangeValuse();
        StageEditorManager.Instance.StageMain.DisableToggles();
        gameObject.SetActive(false);
    }

    public void CloseByToggle() {
        OnChangeValuse();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true when at least one toggle is on, and false when all are off.
    /// </summary>
    public bool CloseCheck() {
        bool check = true;
        for(int i = 0; i < m_kItemMaxNum; i++) {
            if(m_toggleList[i].isOn) {
                check = false;
                break;
            }
        }
        
        if(check) {
            return false;
        }
        return true;
    }

    public void OnChangeValuse() {
        // check is true only if some non-empty slot is switched off. If every non-empty slot is
        // on, the column's entry is removed and not added back, which means every slot is allowed.
        bool check = false;
        for(int i = 0; i < m_kItemMaxNum; i++) {
            if(m_toggleList[i].isOn == false && m_nextBlockList[i].m_tileInfo.kind != (int)TileKind.none) {
                check = true;
                break;
            }
        }
        
        if(m_lineDict == null) {
            // The dictionary is created lazily. Any existing entry for the column is removed
            // first, so the Add below can't hit a duplicate key.
            m_lineDict = new Dictionary<int, List<int>>();
        }
        else if(m_lineDict.ContainsKey(m_currentCol)) {
            m_lineDict.Remove(m_currentCol);
        }

        if(check) {
            List<int> lineList = new List<int>();
            int checkNext = 0;
            // Indices count only non-empty slots. For example, with slots 0, 1 and 3 filled, slot
            // 2 empty, and toggles 0 and 3 on with 1 off, the list is [0, 2].
            for(int i=0; i<m_kItemMaxNum; i++) {
                if(StageEditorManager.Instance.NextBlockPanel.NextBlockList[i].m_tileInfo.kind != (int)TileKind.none) {
                    if(m_toggleList[i].isOn) {
                        lineList.Add(checkNext);
                    }
                    checkNext++;
                }
            }
            m_lineDict.Add(m_currentCol, lineList);
        }
    }

    public void SaveLineSpawn(StageSpec sSpec) {
        // A null or empty dictionary is saved as null, so a spec where every column allows every
        // slot carries no dictionary.
        if(m_lineDict == null || m_lineDict.Count == 0) {
            sSpec.SpawnableTileInfoIndexByColumn = null;
        }
        else {
            sSpec.SpawnableTileInfoIndexByColumn = m_lineDict;
        }
    }
}
