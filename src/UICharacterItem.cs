/*
 * One pooled scroll row that passes its UICharacterData on to its character cells. Setup binds the
 * row and each cell. The other methods forward refresh, model creation and model removal to the
 * same cells.
 */
using System.Collections.Generic;
using UnityEngine;
using ElneFen.Logic;
using PelbeLor;
using PelbeLor.Library;
using UnityEngine.UI;
using TMPro;

public class UICharacterItem : PooledScrollRectElement<UICharacterData>
{
	public UICharacterCell[] m_characterCells;

	private UICharacterData m_currentData;

	public override void Setup(int placement, List<UICharacterData> allData)
	{
		// An out-of-range placement is ignored, and the row keeps its earlier data.
		if (placement < 0 || placement >= allData.Count)
		{
			return;
		}
		m_currentData = allData[placement];
		for (int i = 0; i < m_currentData.m_characterDataList.Count; i++)
		{
			// Each cell gets its global index, row times 3 plus column, so row 4, column 2 is
			// index 14. m_characterCells needs at least as many cells as the row has entries.
			m_characterCells[i].SetCharacterInfo(m_currentData.m_characterDataList[i], placement * 3 + i, m_currentData.m_IsToggle, m_currentData, m_currentData.m_isFriendHome);
		}
	}

	public void UpdateSelect()
	{
		for (int i = 0; i < m_currentData.m_characterDataList.Count; i++)
		{
			m_characterCells[i].UpdateSelectCharacterInfo();
		}
	}

	public void UpdateCollect()
	{
		for (int i = 0; i < m_currentData.m_characterDataList.Count; i++)
		{
			m_characterCells[i].UpdateCollectCharacterInfo();
		}
	}

	public void CreateCharacterModel()
	{
		for (int i = 0; i < m_currentData.m_characterDataList.Count; i++)
		{
			m_characterCells[i].CreateCharacter();
		}
	}

	public void RemoveCharacterGameObject()
	{
		for (int i = 0; i < m_currentData.m_characterDataList.Count; i++)
		{
			m_characterCells[i].RemoveCharacterGameObject();
		}
	}
}
