/*
 * Edits per-tile spawn limits, a maximum on the board and a maximum in the stage, for the nine
 * next-block slots. It owns no tile buttons: UpdatePanelInfo takes the list from the
 * NextBlockPanel and copies each button's base and overlay sprites into fixed sprite renderers, so
 * that panel must have built its buttons first. InitPanel blanks everything, mirrors the current
 * slots, and then matches each TileLimit in the spec to a slot by color and kind to fill its two
 * fields. SaveSpawnTileLimit builds the limit list from the non-empty slots that have a nonzero
 * value, or sets it null when none qualify.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using ProtoBufClientData;
using PelbeLor.Library;
using TMPro;

public class EditorNextLimitPanel : MonoBehaviour
{
    /// <summary>
    /// The lists here are indexed in parallel with the next-block panel's button list, which also
    /// holds nine buttons.
    /// </summary>
    private const int m_kListMaxNum = 9;
    private List<SpriteRenderer> m_nextBlockBaseImageList;
    private List<SpriteRenderer> m_nextBlockEyeImageList;
    private List<SpriteRenderer> m_nextBlockOverlayImageList;
    private List<TMP_InputField> m_inputMaxInStageList;
    private List<TMP_InputField> m_inputMaxInBoardList;
    private List<TileButton> m_nextBlockList;

    
    /// <summary>
    /// Each slot has three renderers under NextLimitTile{i} and one field in each of the two input
    /// groups.
    /// </summary>
    public void Initialze()
    {
        m_nextBlockBaseImageList = new List<SpriteRenderer>();
        m_nextBlockEyeImageList = new List<SpriteRenderer>();
        m_nextBlockOverlayImageList = new List<SpriteRenderer>();
        m_inputMaxInStageList = new List<TMP_InputField>();
        m_inputMaxInBoardList = new List<TMP_InputField>();

        for (int i = 0; i < m_kListMaxNum; i++)
        {
            m_nextBlockBaseImageList.Add(transform.FindChild("MainPanel/NextLimitTile" + i + "/Base").GetComponent<SpriteRenderer>());
            m_nextBlockEyeImageList.Add(transform.FindChild("MainPanel/NextLimitTile" + i + "/Eye").GetComponent<SpriteRenderer>());
            m_nextBlockOverlayImageList.Add(transform.FindChild("MainPanel/NextLimitTile" + i + "/Overlay").GetComponent<SpriteRenderer>());
			m_inputMaxInBoardList.Add (transform.FindChild("InputMaxInBoard/NextInput"+i).GetComponent<TMP_InputField>());
			m_inputMaxInStageList.Add (transform.FindChild("InputMaxInStage/NextInput"+i).GetComponent<TMP_InputField>());
			 
		}
    }

    public void InitPanel( StageSpec sSpec)
    {
        // deleteNextTiles sets every field to "00", and UpdatePanelInfo then sets the fields of
        // empty slots to "0". A filled slot with no matching limit in the spec therefore keeps
        // "00", which still parses as 0 when saved.
        deleteNextTiles();
        UpdatePanelInfo();
		if (sSpec.SpawnTileLimits != null)
		{
			int vIndex=-1;
			foreach (TileLimit tLimit in sSpec.SpawnTileLimits)
			{
				vIndex = -1;
				// FindIndex returns the first matching slot, so if two slots hold the same tile
				// only the first gets the values. A limit whose tile is in no slot returns -1 and
				// is skipped.
				vIndex = m_nextBlockList.FindIndex(x => (x.m_tileInfo.color == tLimit.color && x.m_tileInfo.kind == tLimit.kind));
				if (vIndex != -1)
				{
					m_inputMaxInBoardList[vIndex].text = tLimit.maxInBoard.ToString();
					m_inputMaxInStageList[vIndex].text = tLimit.maxInStage.ToString();
				}
			}
		}
    }
        
    public void UpdatePanelInfo()
    {
        int vIndex = 0;
        // The list is read again on each call, so buttons rebuilt by the next-block panel are
        // picked up.
        m_nextBlockList = StageEditorManager.Instance.NextBlockPanel.NextBlockList;
        foreach (TileButton tButton in m_nextBlockList)
        {
            // The Eye renderer is not updated here and stays blank from deleteNextTiles.
            m_nextBlockBaseImageList[vIndex].sprite = tButton.m_tileView.m_baseSpriteRenderer.sprite;
            m_nextBlockOverlayImageList[vIndex].sprite = tButton.m_tileView.m_overlaySpriteRenderer.sprite;
			if( tButton.m_tileInfo.kind == (int)TileKind.none )
			{
				m_inputMaxInBoardList[vIndex].text = "0";
				m_inputMaxInStageList[vIndex].text = "0";
			}
            vIndex++;
        }
    }

    private void deleteNextTiles()
    {
		foreach(TMP_InputField InputField in m_inputMaxInStageList ) 
			InputField.text = "00";
        foreach(TMP_InputField InputField in m_inputMaxInBoardList )
			InputField.text = "00";

        for (int i = 0; i < m_kListMaxNum; i++)
        {
            m_nextBlockBaseImageList[i].sprite = TMonoSingleton<TileSpriteManager>.Instance.TileBlank;
            m_nextBlockEyeImageList[i].sprite = TMonoSingleton<TileSpriteManager>.Instance.TileBlank;
            m_nextBlockOverlayImageList[i].sprite = TMonoSingleton<TileSpriteManager>.Instance.TileBlank;
        }
    }

	public void SaveSpawnTileLimit(StageSpec sSpec)
	{
        // byte.Parse accepts only 0 to 255. Larger values throw OverflowException and non-numeric
        // text throws FormatException.
        byte maxinboard = 0;
        byte maxinstage = 0;

        bool firstSave = true;
        bool isSave = false;

        for (int i=0; i<m_kListMaxNum; i++)
        {	
            if (m_nextBlockList[i].m_tileInfo.kind != (int)TileKind.none)
            {
                maxinboard = byte.Parse(m_inputMaxInBoardList[i].text);
                maxinstage = byte.Parse(m_inputMaxInStageList[i].text);

                // A slot whose two values are both zero produces no limit entry.
                if (maxinboard != 0 || maxinstage != 0)
                {
                    // The list is created only once the first qualifying slot is found. Both
                    // branches replace any existing list with a new empty one, so the earlier
                    // limits are dropped.
                    if (firstSave == true)
                    {
                        if (sSpec.SpawnTileLimits == null)
                            sSpec.SpawnTileLimits = new List<TileLimit>();
                        else
                            sSpec.SpawnTileLimits = new List<TileLimit>();

                        firstSave = false;
                    }


                    TileLimit tLimit = new TileLimit();
                    tLimit.color = m_nextBlockList[i].m_tileInfo.color;
                    tLimit.kind = m_nextBlockList[i].m_tileInfo.kind;
                    tLimit.maxInBoard = maxinboard;
                    tLimit.maxInStage = maxinstage;

                    sSpec.SpawnTileLimits.Add(tLimit);
                    isSave = true;
                }
            }
        }
        // When no slot qualified, the old list was never replaced, so it is nulled here; null
        // means the stage has no spawn limits.
        if (isSave == false && sSpec.SpawnTileLimits != null)
        {
            sSpec.SpawnTileLimits = null;
        }

	}
		
	public void SetInputfieldNavi()
	{
		// Adds the board field and then the stage field for each slot, so navigation alternates
		// between the two columns.
		for(int i=0;i<m_kListMaxNum;i++){
			StageEditorManager.Instance.InputFieldNavi.AddSelectTablList (m_inputMaxInBoardList [i].gameObject);
			StageEditorManager.Instance.InputFieldNavi.AddSelectTablList (m_inputMaxInStageList [i].gameObject);
		}
	}
}
