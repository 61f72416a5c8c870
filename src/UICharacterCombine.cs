/*
 * Lets the player put characters of one grade into a set of combine slots and send them to the
 * server for a combine. The roster is sorted with owned characters first and laid out three per
 * row in a pooled scroll list. The public check, select and unselect methods keep the slots, the
 * grade icon and the combine button in step. Filling the last slot loads the price and shows the
 * button. OnClickCombine then either sends the chosen characters or opens the shop. CombineResult
 * drops the spent characters, rebuilds the list and shows the result popup.
 */
using System.Collections.Generic;
using UnityEngine;
using ElneFen.Logic;
using PelbeLor;
using PelbeLor.Library;
using UnityEngine.UI;
using TMPro;
using BPProtocol;
using System;

public class UICharacterCombine : UIBase
{
	/// <summary>
	/// Combine slots, filled in list order. Every slot must be filled before a combine is sent.
	/// </summary>
	[SerializeField]
	private List<UICombineSeletedItem> m_combineSeletedItemList;

	[SerializeField]
	private GameObject m_combineButton;

	[SerializeField]
	private TextMeshProUGUI m_textCombinePriceValue;

	[SerializeField]
	private Image m_imageCombineCurrency;

	[SerializeField]
	private Image m_imageCombineGrade;

	[SerializeField]
	private TextMeshProUGUI m_textCurrentSortType;

	[SerializeField]
	private UICharacterList m_uiCharacterList;

	[SerializeField]
	private UICharacterGachaResultPopup m_resultPopup;

	/// <summary>
	/// Every character definition, copied in Initialize and re-sorted on each rebuild.
	/// </summary>
	private List<CharacterData> m_chracterList;

	/// <summary>
	/// Rows of three built from m_chracterList. UnSelectCharcterItem clears their toggle flags.
	/// </summary>
	private List<UICharacterData> m_uiCharacterDataList;

	/// <summary>
	/// Price entry set by setCombineCurreny and read by OnClickCombine. Stays unset until the last
	/// slot has been filled once.
	/// </summary>
	private GachaStockData m_currentGachaStockData;

	public override void Dispose()
	{
	}

	/// <summary>
	/// Clears the slots before hiding, so a reopen starts empty. Then restores the currency panel
	/// and returns to character select.
	/// </summary>
	public override void Close()
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
		resetSelected();
		base.gameObject.SetActive(value: false);
		(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency) as UICurrency).ReturnBaseSetting();
        TMonoSingleton<UIManager>.Instance.Open(UIType.kCharacterSelect);
    }

	public override UIType GetUIType()
	{
		return UIType.kCharacterCombine;
	}

	public override void Initialize()
	{
		// Only definitions are copied. Ownership is read when sorting, so this list needs no
		// refresh when the player gains or loses characters.
		m_chracterList = new List<CharacterData>();
		m_uiCharacterDataList = new List<UICharacterData>();
		foreach (KeyValuePair<int, CharacterData> characterDataDict in TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict)
		{
			m_chracterList.Add(characterDataDict.Value);
		}
	}

	public override void Open()
	{
		base.gameObject.SetActive(value: true);
		// The list is switched off and on around the rebuild. UICharacterList's OnDisable and
		// OnEnable remove and recreate the models of the visible rows.
		m_uiCharacterList.gameObject.SetActive(value: false);
		resetSelected();
		updateCharacterDataList();
		m_uiCharacterList.gameObject.SetActive(value: true);
		// The label names the owned-first order that isCompareSortCharacterType applies.
		m_textCurrentSortType.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("character.ui.sort.collected");
		(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency) as UICurrency).SetPanelInfo(isDouble: true);
	}

	private void updateCharacterDataList()
	{
		m_uiCharacterList.gameObject.SetActive(value: false);
		if (m_uiCharacterDataList.Count != 0)
		{
			m_uiCharacterDataList.Clear();
		}
		m_chracterList.Sort(isCompareSortCharacterType);
		// Rows round up. With 7 characters, 7 % 3 is 1, so there are 7 / 3 + 1 = 3 rows, and the
		// last row is [c6, null, null].
		int rowCount = ((m_chracterList.Count % 3 != 0) ? (m_chracterList.Count / 3 + 1) : (m_chracterList.Count / 3));
		int characterIndex = 0;
		for (int i = 0; i < rowCount; i++)
		{
			List<CharacterData> rowCharacters = new List<CharacterData>();
			for (int j = 0; j < 3; j++)
			{
				characterIndex = i * 3 + j;
				if (characterIndex < m_chracterList.Count)
				{
					rowCharacters.Add(m_chracterList[characterIndex]);
				}
				else
				{
					// Null pads short rows so each row holds exactly three entries, matching
					// ToggleArray's length.
					rowCharacters.Add(null);
				}
			}
			m_uiCharacterDataList.Add(new UICharacterData(rowCharacters, isToggle: true));
		}
		// Hands the new rows to the pooled list, scrolls back to the top, then refreshes the
		// sprite mask.
		m_uiCharacterList.SetScrollListData(m_uiCharacterDataList);
		m_uiCharacterList.UpdateCurrentMoved();
		m_uiCharacterList.SetScrollMove(0);
		m_uiCharacterList.RefreshFucnction();
		m_uiCharacterList.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Owned characters sort before unowned ones. Within each group higher IDs come first, because
	/// A at or below B returns 1. Example: owned IDs 5 and 7 compare as 1, so 7 is placed before 5.
	/// </summary>
	private int isCompareSortCharacterType(CharacterData dataA, CharacterData dataB)
	{
		bool isOwnedA = ClientDataManager.Instance.GetCharacterCount(dataA.ID) > 0;
		bool isOwnedB = ClientDataManager.Instance.GetCharacterCount(dataB.ID) > 0;
		if (isOwnedA && !isOwnedB)
		{
			return -1;
		}
		if (!isOwnedA && isOwnedB)
		{
			return 1;
		}
		if (isOwnedA && isOwnedB)
		{
			return (dataA.ID <= dataB.ID) ? 1 : (-1);
		}
		return (dataA.ID <= dataB.ID) ? 1 : (-1);
	}

	public void SetChracterSeletedItem(CharacterData cData)
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UICharacterCombineSelected);
		// The grade icon shows one grade above the picked character's grade.
		m_imageCombineGrade.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(cData.grade + 1);
		// Places the character in the first empty slot. If every slot is already filled, nothing
		// is placed here.
		for (int i = 0; i < m_combineSeletedItemList.Count; i++)
		{
			if (!m_combineSeletedItemList[i].IsSelected)
			{
				m_combineSeletedItemList[i].SetUpItemInfo(cData);
				break;
			}
		}
		int index = 0;
		bool isAllSlotsFilled = true;
		// A second pass finds the next empty slot after the fill.
		for (int j = 0; j < m_combineSeletedItemList.Count; j++)
		{
			if (!m_combineSeletedItemList[j].IsSelected)
			{
				isAllSlotsFilled = false;
				index = j;
				break;
			}
		}
		// With every slot filled, the price for this grade is loaded and the combine button is
		// shown.
		if (isAllSlotsFilled)
		{
			setCombineCurreny(cData.grade);
			return;
		}
		// Otherwise the button stays hidden, and the next empty slot's off image is hidden to mark
		// it as the next one to fill.
		m_combineButton.SetActive(value: false);
		m_combineSeletedItemList[index].setActiveOffImage(isActive: false);
	}

	public void UnSelectCharcterItem(CharacterData cData, bool isSelectedItem = false)
	{
		// Slots are matched by reference to the same CharacterData. If no slot holds it, nothing
		// changes and no sound plays.
		UICombineSeletedItem selectedItem = m_combineSeletedItemList.Find((UICombineSeletedItem x) => x.ChracterData == cData);
		if (null != selectedItem)
		{
			selectedItem.UnSelectItem();
		}
		else
		{
			return;
		}
		int index = 0;
		bool isAllSlotsEmpty = true;
		// Walks from the end so that index finishes on the lowest empty slot. isAllSlotsEmpty stays
		// true only if no slot is still filled.
		for (int i = m_combineSeletedItemList.Count - 1; i >= 0; i--)
		{
			if (!m_combineSeletedItemList[i].IsSelected)
			{
				index = i;
				m_combineSeletedItemList[index].setActiveOffImage(isActive: true);
			}
			else
			{
				isAllSlotsEmpty = false;
			}
		}
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UICharacterCombineDeselected);
		// Only the lowest empty slot, the next one to fill, has its off image hidden.
		m_combineSeletedItemList[index].setActiveOffImage(isActive: false);
		// Any removal leaves a slot empty, so the combine button is always hidden here.
		m_combineButton.SetActive(value: false);
		if (isAllSlotsEmpty)
		{
			m_imageCombineGrade.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(0);
		}
		// With isSelectedItem set, the toggle for this character is also cleared. The character's
		// row is found first, then its column within that row, and the visible rows are redrawn.
		if (isSelectedItem)
		{
			UICharacterData rowData = m_uiCharacterDataList.Find((UICharacterData x) => x.m_characterDataList.Contains(cData));
			int column = rowData.m_characterDataList.FindIndex((CharacterData x) => x == cData);
			if (column >= 0)
			{
				rowData.ToggleArray[column] = false;
			}
			m_uiCharacterList.UpdateSelect();
		}
	}

	/// <summary>
	/// True when any slot already holds this exact CharacterData instance.
	/// </summary>
	public bool IsAreadySetChracter(CharacterData cData)
	{
		return null != m_combineSeletedItemList.Find((UICombineSeletedItem x) => x.ChracterData == cData);
	}

	public void setCombineCurreny(int grade)
	{
		// The pool key is 200 plus the grade, so grade 2 reads pool 202, using the current UTC
		// time.
		m_currentGachaStockData = TMonoSingleton<LogicDataManager>.Instance.GachaStockDataStorage.GetGachaDataFromPool(200 + grade, DateTime.UtcNow);
		// A priceValue of 300 shows as "x 300".
		m_textCombinePriceValue.text = string.Format("x {0}", m_currentGachaStockData.priceValue);
		m_imageCombineCurrency.sprite = TMonoSingleton<SpriteManager>.Instance.GetPriceTypeSprite(m_currentGachaStockData.priceType);
		m_combineButton.SetActive(value: true);
	}

	/// <summary>
	/// Empties every slot, hides the button, marks slot 0 as the next to fill and resets the grade
	/// icon. The slot list must not be empty.
	/// </summary>
	private void resetSelected()
	{
		for (int i = 0; i < m_combineSeletedItemList.Count; i++)
		{
			m_combineSeletedItemList[i].UnSelectItem();
		}
		m_combineButton.SetActive(value: false);
		m_combineSeletedItemList[0].setActiveOffImage(isActive: false);
		m_imageCombineGrade.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(0);
	}

	public void OnClickCombine()
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
		// Uses the price saved by setCombineCurreny, so setCombineCurreny must have run first.
		if (ClientDataManager.Instance.CheckBuyAbleCurrency((CurrencyType)m_currentGachaStockData.priceType, m_currentGachaStockData.priceValue))
		{
			List<CharacterData> list = new List<CharacterData>();
			// Any empty slot ends the method without sending, so only a full set of slots reaches
			// the server.
			for (int i = 0; i < m_combineSeletedItemList.Count; i++)
			{
				if (m_combineSeletedItemList[i].IsSelected)
				{
					list.Add(m_combineSeletedItemList[i].ChracterData);
					continue;
				}
				return;
			}
			TMonoSingleton<BPNetworkManager>.Instance.Combine(list, m_currentGachaStockData);
		}
		else
		{
			(TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup) as UIShopPopup).OpenOrderToggle((CurrencyType)m_currentGachaStockData.priceType);
		}
	}

	public bool CheckGrade(CharacterData cData)
	{
		// Compares against the first filled slot's grade. When no slot is filled, any grade
		// passes.
		List<UICombineSeletedItem> filledSlots = m_combineSeletedItemList.FindAll((UICombineSeletedItem x) => x.ChracterData != null);
		if (filledSlots.Count > 0 && filledSlots[0].ChracterData.grade != cData.grade)
		{
			UIMessagePopUp messagePopUp = TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp) as UIMessagePopUp;
			if (messagePopUp != null)
			{
				messagePopUp.SetMassegePopUp(BPMessageType.kOk, TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("character.ui.combine.error1"), TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"), "Cancel", "No");
			}
			return false;
		}
		return true;
	}

	public bool CheckCount()
	{
		// Compares with a fixed 3, not with the size of the slot list.
		return m_combineSeletedItemList.FindAll((UICombineSeletedItem x) => x.ChracterData != null).Count < 3;
	}

	public void CombineResult(List<string> uidList, int resultCharacterID)
	{
		// Removes the spent characters by uid before the rebuild, so the sort sees the new
		// ownership counts.
		uidList.ForEach(delegate (string x)
		{
			ClientDataManager.Instance.RemoveCharacter(x);
		});
		resetSelected();
		updateCharacterDataList();
		// The result popup opens only when the ID is found in the definition table. It gets no
		// price data and no new badge.
		TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(resultCharacterID, out CharacterData resultData);
		if (resultData != null)
		{
			m_resultPopup.SetInfo(resultData);
		}
	}

	public override bool OnBackPressed()
	{
		// Back closes the result popup first and reports the press as handled. Otherwise the base
		// class handles it.
		if (m_resultPopup.gameObject.activeInHierarchy)
		{
			m_resultPopup.gameObject.SetActive(value: false);
			return true;
		}
		return base.OnBackPressed();
	}
}
