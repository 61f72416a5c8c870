/*
 * Manages the nine next-block slots of a stage spec. Each slot is a tile button created at runtime
 * under MainPanel and paired by index with a TMP input field holding its probability. Initialze
 * finds the fixed input fields and the magic hat toggle. InitPanel destroys the earlier buttons,
 * builds nine new ones, seeds slot 0 with a default tile, and then overwrites slots from the
 * spec's SpawnableTileInfos. SaveNextTiles writes the non-empty slots back and reports whether any
 * were saved. The next-limit panel reads NextBlockList, so rebuilding the buttons here changes
 * what that panel shows.
 */
using UnityEngine;
using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine.UI;
using ProtoBufClientData;
using TMPro;

  

public class EditorNextBlockPanel : MonoBehaviour
{
    /// <summary>
    /// Exposes the live list: InitPanel clears and refills this same instance, so anyone holding
    /// the reference sees the new buttons.
    /// </summary>
    public List<TileButton> NextBlockList{ get{ return m_nextBlockList; } }
    private const int m_kListMaxNum = 9;
    private List<TileButton> m_nextBlockList;
    private List<TMP_InputField> m_inputFieldList;
    private Transform m_nextBlockGrid;
    private Transform m_textFieldGrid;
    private Toggle m_magichatToggle;


    /// <summary>
    /// Must run before InitPanel, because deleteNextTiles iterates m_nextBlockList, which stays
    /// null until this assigns it.
    /// </summary>
    public void Initialze()
    {
        m_nextBlockList = new List<TileButton>();
        m_inputFieldList = new List<TMP_InputField>();
        m_nextBlockGrid = transform.FindChild("MainPanel");
        m_textFieldGrid = transform.FindChild("TextPanel");
        m_magichatToggle = transform.FindChild("SideButton").GetComponent<Toggle>();

        for(int i = 0; i < m_kListMaxNum; i++)
        {
            m_inputFieldList.Add( m_textFieldGrid.transform.FindChild( string.Format("InputField{0}",i) ).GetComponent<TMP_InputField>() );
        }
    }

    public void InitPanel(StageSpec sSpec)
    {
        deleteNextTiles();
        for (int i = 0; i < m_kListMaxNum; i++ )
        {
            // Clones the TileButton prefab from the scene's EditorPrefabBox, which is searched
            // again on every iteration.
            GameObject button = GameObject.Instantiate(GameObject.FindObjectOfType<EditorPrefabBox>().TileButton);
            button.transform.SetParent(m_nextBlockGrid, false);//set parent without changing local scale
			// The scale is set explicitly after parenting, so every slot shows at 0.385 of its
			// size whatever the prefab's own scale is.
			button.transform.localScale = new Vector3(0.385f, 0.385f, 1.0f);
            m_nextBlockList.Add(button.GetComponent<TileButton>());
            m_nextBlockList[i].Initialzie(0, 0, false, EditorPanelType.kNextBlockPanel);
			m_inputFieldList[i].text = "0";
        }

        // Slot 0 starts with TileInfo(1,1,0,0). When the spec lists at least one spawnable tile,
        // its first entry replaces this default.
        m_nextBlockList[0].InitTileInfo(new TileInfo(1,1,0,0), EditorPanelType.kNextBlockPanel);

        if( sSpec != null )
        {
			int vIndex = 0;
			foreach( TileInfo ninfo in sSpec.SpawnableTileInfos )
			{
                m_nextBlockList[vIndex].InitTileInfo(ninfo, EditorPanelType.kNextBlockPanel);
				m_inputFieldList[vIndex].text = ninfo.probability.ToString();
				vIndex++;
			}
		}
    }
    /// <summary>
    /// Destroy only removes the objects at the end of the frame, but the list is cleared at once,
    /// so the new buttons take indices starting again at 0.
    /// </summary>
    private void deleteNextTiles()
    {
        foreach(TileButton tButton in m_nextBlockList)
            Destroy(tButton.gameObject);
        m_nextBlockList.Clear();
    }

    public bool SaveNextTiles(StageSpec sSpec)
    {
        // Always replaces the spec's list with a new one, even when nothing is saved; the caller
        // learns that case from the return value.
        sSpec.SpawnableTileInfos = new List<TileInfo>();
        bool isSave = false;
        for (int i = 0; i < m_kListMaxNum; i++ )
        {
            if(m_nextBlockList[i].m_tileInfo.kind != (int)TileKind.none )
            {
                // int.Parse throws on text that is not an integer.
                m_nextBlockList[i].m_tileInfo.probability = int.Parse(m_inputFieldList[i].text);
                sSpec.SpawnableTileInfos.Add(m_nextBlockList[i].m_tileInfo);
                isSave = true;
            }
        }
        return isSave;
    }

	public void SetInputfieldNavi()
	{
		for(int i=0;i<m_kListMaxNum;i++){
			// Registers the fields in slot order for input navigation.
			StageEditorManager.Instance.InputFieldNavi.AddSelectTablList (m_inputFieldList [i].gameObject);
		}
	}

    /// <summary>
    /// Returns true only when the first slot matching both kind and color is a button other than
    /// clickedButton. For example, if slots 2 and 5 both match and clickedButton is slot 5, slot 2
    /// is found first and the result is true; if clickedButton is slot 2, the result is false even
    /// though slot 5 also matches.
    /// </summary>
    public bool HasNextBlock(TileKind tKind, TileColorInfo tColorInfo, TileButton clickedButton)
    {
        for (int i=0; i<m_kListMaxNum; i++)
        {
            if (m_nextBlockList[i].m_tileInfo.kind == (int)tKind && m_nextBlockList[i].m_tileInfo.color == (int)tColorInfo)
            {
				if (clickedButton == m_nextBlockList [i])
					return false;
				else
					return true;
            }
        }
		return false;
    }

    public void OnChangeMagicHatToggle (bool isOn)
    {
        // The two views are switched in opposite directions, so exactly one of the stage view and
        // the magic hat panel is shown.
        StageEditorManager.Instance.StageMain.gameObject.SetActive(!isOn);
        StageEditorManager.Instance.MagicHatPanel.gameObject.SetActive(isOn);
    }

    public void DisableMagicPanel()
    {
        // Only clears the toggle; this method does not touch either panel directly.
        m_magichatToggle.isOn = false;
    }
}
