/*
 * Runs the character select screen. Initialize copies every character and collection definition
 * from LogicDataManager into local lists and fills the collection scroll list, so it must run
 * before Open. Open shows the screen, spawns the current representative character under the pivot,
 * and rebuilds the grid. The grid is rebuilt by sorting the characters with the current sort type
 * and cutting them into rows of three. A sort choice is stored in PlayerPrefs, so the next
 * Initialize restores it.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;
using ElneFen.Logic;
using TMPro;
using BPProtocol;

public class UICharacterSelect : UIBase
{
    // 한줄에 3개씩 나오므로, 상수 3을 지정한다.
    public const int m_kCharacterCellSize = 3;
    /// <summary>
    /// PlayerPrefs key under which the chosen sort type is stored as an int.
    /// </summary>
    private const string m_kCharacterSelectSortTypeKey = "CharacterSortTypeKey";
    [SerializeField]
    private Image m_rankIconImage;
    [SerializeField]
    private TextMeshProUGUI m_currentCharacterName;
    /// <summary>
    /// Every character definition, sorted again in place on each grid rebuild.
    /// </summary>
    private List<CharacterData> m_chracterList;
    /// <summary>
    /// One entry per grid row, each holding exactly m_kCharacterCellSize slots.
    /// </summary>
    private List<UICharacterData> m_uiCharacterDataList;
    private CharacterSortType m_currentCharacterSortType;
    [SerializeField]
    private UICharacterList m_uiCharacterList;
    [SerializeField]
    private Transform m_characterPivot;
    [SerializeField]
    private GameObject[] m_sortCheckGos;
    [SerializeField]
    private GameObject m_sortGroupGo;
    [SerializeField]
    private Toggle m_characterSortToggle;
    [SerializeField]
    private TextMeshProUGUI m_textCurrentSortType;
    [SerializeField]
    private TextMeshProUGUI m_textSortColleted;
	[SerializeField]
	private TextMeshProUGUI m_textSortGrade;
    [SerializeField]
    private TextMeshProUGUI m_textSortType;
    [SerializeField]
    private GameObject m_selectMiddlePanel;
    [SerializeField]
    private GameObject m_selectBottomPanel;
    [SerializeField]
    private GameObject m_collectionMiddlePanel;
    [SerializeField]
    private GameObject m_sortArrowGo;
    /// <summary>
    /// Spawned representative object and its ID; UpdateCurrentCharacter compares the ID so it can
    /// skip spawning the same character again.
    /// </summary>
    GameObject m_currentCharacterGo = null;
    int m_currentCharacterID = 0;
    public UICharacterSprites UICharacterSprites;

    [SerializeField]
    private UICharacterCollectionScrollList m_uicharacterCollectionScrollList;
    private List<CharacterCollectionData> m_characterCollectionDataList;
    #region 초기화

    public override void Initialize()
    {
        // The sort type is kept in PlayerPrefs and is kCollected when nothing is stored.
        // OnChangeGradeToggle indexes m_sortCheckGos with this value minus one, so stored values
        // must start at 1.
        m_currentCharacterSortType = (CharacterSortType)PlayerPrefs.GetInt(m_kCharacterSelectSortTypeKey, (int)CharacterSortType.kCollected);
        m_chracterList = new List<CharacterData>();
        m_uiCharacterDataList = new List<UICharacterData>();
        m_characterCollectionDataList = new List<CharacterCollectionData>();

        // The dictionary values are copied, so later sorts reorder only this local list.
        foreach (KeyValuePair<int, CharacterData> dic in TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict)
        {
            m_chracterList.Add(dic.Value);
        }

        foreach (KeyValuePair<int, CharacterCollectionData> dic in TMonoSingleton<LogicDataManager>.Instance.CharacterCollectionDataStorage.CharacterCollectionDataDict)
        {
            m_characterCollectionDataList.Add(dic.Value);
        }

        // Sorted once here before the scroll list gets the data; updateCollectionList sorts it
        // again when it refreshes.
        m_characterCollectionDataList.Sort(isCompareCollectionSort);
        m_uicharacterCollectionScrollList.SetScrollListData(m_characterCollectionDataList);
    }

    /// <summary>
    /// Nothing is released here.
    /// </summary>
    public override void Dispose()
    {

    }
    #endregion // 초기화

    #region 열/닫
    public override UIType GetUIType()
    {
        return UIType.kCharacterSelect;
    }

    public override void Close()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        // Closing changes the scene to the main scene rather than just hiding this object.
        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kMain);
    }

    public override void Open()
    {
        this.gameObject.SetActive(true);

        // 현재 대표 캐릭터의 위치 갱신
        UpdateCurrentCharacter();
        // Shows the enum name for now; the sort comparer writes the localized label into the same
        // text whenever it compares two characters.
        m_textCurrentSortType.text = m_currentCharacterSortType.ToString();
        updateCharacterDataList();
    }
    #endregion // 열/닫

    /// <summary>
    /// 대표 캐릭터 리스트 갱신
    /// </summary>
    private void updateCharacterDataList()
    {
        // The list stays hidden while its rows are rebuilt and is shown again at the end.
        m_uiCharacterList.gameObject.SetActive(false);
        if (0 != m_uiCharacterDataList.Count)
        {
            m_uiCharacterDataList.Clear();
        }

        // Uses isCompareSortCharacterType, so the order follows m_currentCharacterSortType at the
        // time of the call.
        m_chracterList.Sort(isCompareSortCharacterType);
        
        // Rounds up to whole rows; for example, 7 characters gives 7 % 3 = 1, so 7 / 3 + 1 = 3
        // rows.
        int line = (m_chracterList.Count % m_kCharacterCellSize == 0) ? m_chracterList.Count / m_kCharacterCellSize : m_chracterList.Count / m_kCharacterCellSize + 1;
        int charactorIndex = 0;
        for (int j = 0; j < line; j++)
        {
            List<CharacterData> tempCharacterDataList = new List<CharacterData>();
            for (int i = 0; i < m_kCharacterCellSize; i++)
            {
                // Row-major index; in the 7-character case, row 2 looks at indexes 6, 7 and 8.
                charactorIndex = (j * m_kCharacterCellSize + i);
                if (charactorIndex < m_chracterList.Count)
                {
                    tempCharacterDataList.Add(m_chracterList[charactorIndex]);
                }
                else
                {
                    // A null pads the last row to three slots, so indexes 7 and 8 become empty
                    // cells.
                    tempCharacterDataList.Add(null);
                }
            }

            m_uiCharacterDataList.Add(new UICharacterData(tempCharacterDataList, false, false));
        }

        // The data is set before the scroll position is reset to 0 and the list is refreshed.
        m_uiCharacterList.SetScrollListData(m_uiCharacterDataList);
        m_uiCharacterList.UpdateCurrentMoved();
        m_uiCharacterList.SetScrollMove(0);
        m_uiCharacterList.RefreshFucnction();
        m_uiCharacterList.gameObject.SetActive(true);
    }

    /// <summary>
    /// 현재 대표 캐릭터 위치 갱신
    /// </summary>
    public void UpdateCurrentCharacter()
    {
        // 기존 캐릭터가 있다면 제거
        if (m_currentCharacterGo != null)
        {
            // When the same character is already shown, this returns early, which also skips
            // m_uiCharacterList.UpdateSelect below.
            if (m_currentCharacterID == ClientDataManager.Instance.CurrentCharacter.m_id)
            {
                return;
            }

            // After destruction the field still holds a reference, but Unity's overloaded ==
            // treats a destroyed object as null, so the next call spawns a new one.
            UnityEngine.Object.DestroyObject(m_currentCharacterGo);
        }

        m_currentCharacterID = ClientDataManager.Instance.CurrentCharacter.m_id;
        // The prefab is parented with worldPositionStays set to false, so it takes the pivot's
        // local layout.
        m_currentCharacterGo = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(m_currentCharacterID);
        m_currentCharacterGo.transform.SetParent(m_characterPivot, false);

        // 대표 캐릭터 이름 및 등급 세팅 (실제 저장된 정보를 가져옴)
        CharacterData tempCharacterData = null;
        // If the ID is missing from the dictionary, the name, grade icon and sorting layer are
        // left unchanged.
        TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(ClientDataManager.Instance.CurrentCharacter.m_id, out tempCharacterData);

        if (tempCharacterData != null)
        {
            m_rankIconImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(tempCharacterData.grade);
            m_currentCharacterName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(tempCharacterData.name);

            // Puts the spawned character's renderers on the "Character" sorting layer.
            BPUtillity.SetSortingLayer(m_currentCharacterGo, SortingLayer.NameToID("Character"));
        }

        m_uiCharacterList.UpdateSelect();
    }

    /// <summary>
    /// 캐릭터 컬렉션 화면 갱신
    /// </summary>
    private void updateCollectionList()
    {
        // Hidden while it is re-sorted and refreshed, then shown again.
        m_uicharacterCollectionScrollList.gameObject.SetActive(false);
        m_characterCollectionDataList.Sort(isCompareCollectionSort);
        m_uicharacterCollectionScrollList.UpdateCurrentMoved();
        m_uicharacterCollectionScrollList.RefreshUI();
        m_uicharacterCollectionScrollList.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds both the grid and the collection list after collection state changes.
    /// </summary>
    public void UpdateCollectCharacter()
    {
        updateCharacterDataList();
        updateCollectionList();
    }

    /// <summary>
    /// 토글 OnChange 함수
    /// </summary>
    /// <param name="isOn"></param>
    public void OnChangeGradeToggle(bool isOn)
    {
        // The arrow and the sort menu are exclusive: the menu is shown only while the toggle is
        // on.
        m_sortArrowGo.SetActive(!isOn);
        m_sortGroupGo.SetActive(isOn);

        if (isOn == true)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
            // 현재 체크표시를 옮김.
            for (int i = 0; i < m_sortCheckGos.Length; i++)
            {
                m_sortCheckGos[i].SetActive(false);
            }

            // Maps sort type value 1 to the first check object, so the enum value must lie between
            // 1 and the array length.
            m_sortCheckGos[((int)m_currentCharacterSortType) - 1].SetActive(true);
        }
    }

    /// <summary>
    /// Puts incomplete collections before completed ones and orders each group by ascending ID; for
    /// example, incomplete IDs 3 and 7 give 3 &gt;= 7 false, so -1 and 3 comes first.
    /// </summary>
    private int isCompareCollectionSort(CharacterCollectionData dataA, CharacterCollectionData dataB)
    {
        bool isCollectA = ClientDataManager.Instance.IsCollectionComplete(dataA.ID);

        bool isCollectB = ClientDataManager.Instance.IsCollectionComplete(dataB.ID);
        // A is complete and B is not, so 1 moves A after B.
        if ((isCollectA) && (!isCollectB))
        {
            return 1;
        }
        else if ((!isCollectA) && (isCollectB))
        {
            return -1;
        }
        else if (isCollectA && isCollectB)
        {
            return (dataA.ID >= dataB.ID) ? 1 : -1;
        }

        return (dataA.ID >= dataB.ID) ? 1 : -1;
    }

    /// <summary>
    /// SortType 기준에 따른 정렬 비교 함수
    /// </summary>
    /// <param name="dataA"></param>
    /// <param name="dataB"></param>
    /// <returns></returns>
    private int isCompareSortCharacterType(CharacterData dataA, CharacterData dataB)
    {
        // Each case also writes its localized label into m_textCurrentSortType, so the label
        // follows the active sort type.
        switch (m_currentCharacterSortType)
        {
            case CharacterSortType.kCollected:
                m_textCurrentSortType.text = m_textSortColleted.GetComponent<StringBagElement>().GetString();
                // A character counts as collected when the player owns at least one.
                bool isCollectA = ClientDataManager.Instance.GetCharacterCount(dataA.ID) > 0;
                bool isCollectB = ClientDataManager.Instance.GetCharacterCount(dataB.ID) > 0;

                // Owned characters come before unowned ones.
                if ((isCollectA == true) && (isCollectB == false))
                {
                    return -1;
                }
                else if ((isCollectA == false) && (isCollectB == true))
                {
                    return 1;
                }
                else if (isCollectA == true && isCollectB == true)
                {
                    // Ties are broken by descending ID; for IDs 4 and 9, 4 <= 9 returns 1, so 9
                    // comes first.
                    return (dataA.ID <= dataB.ID) ? 1 : -1;
                }

                return (dataA.ID <= dataB.ID) ? 1 : -1;
            // Higher grade first, with ties broken by descending ID.
            case CharacterSortType.kGrade:
				m_textCurrentSortType.text = m_textSortGrade.GetComponent<StringBagElement>().GetString();
                if (dataA.grade > dataB.grade)
                {
                    return -1;
                }
                else if (dataA.grade < dataB.grade)
                {
                    return 1;
                }

                return (dataA.ID <= dataB.ID) ? 1 : -1;
            // Lower type value first, with ties broken by descending ID.
            case CharacterSortType.kType:
				m_textCurrentSortType.text = m_textSortType.GetComponent<StringBagElement>().GetString();
                if (dataA.type > dataB.type)
                {
                    return 1;
                }
                else if (dataA.type < dataB.type)
                {
                    return -1;
                }

                return (dataA.ID <= dataB.ID) ? 1 : -1;
            // An unknown sort type returns 1 for every pair.
            default:
                return 1;
        }
    }

    /// <summary>
    /// 정렬 방식 변경
    /// </summary>
    public void OnClickSortItem(int sortType)
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        // The sort menu toggle is switched off before the same-type check, so choosing the active
        // type still closes the menu.
        m_characterSortToggle.isOn = false;

        // Choosing the type that is already active skips the save and the rebuild.
        if (((int)m_currentCharacterSortType) == sortType)
        {
            return;
        }

        // sortType must be a valid CharacterSortType value starting at 1, because
        // OnChangeGradeToggle uses it as an index.
        m_currentCharacterSortType = (CharacterSortType)sortType;

        // 변경된 정렬 방식 PlayerPref에 설정
        PlayerPrefs.SetInt(m_kCharacterSelectSortTypeKey, sortType);

        m_textCurrentSortType.text = m_currentCharacterSortType.ToString();
        // Rebuilds the grid with the new order.
        updateCharacterDataList();
    }

    /// <summary>
    /// 캐릭터 조합 버튼 눌렀을 때
    /// </summary>
    public void OnClickCombineScene()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        gameObject.SetActive(false);
        // Destroying the representative makes the next UpdateCurrentCharacter spawn it again,
        // because the destroyed reference compares equal to null.
        GameObject.Destroy(m_currentCharacterGo);
        // Opens the combine UI with 0 as its argument.
        TMonoSingleton<UIManager>.Instance.Open(UIType.kCharacterCombine, 0);
    }

    /// <summary>
    /// 캐릭터 가챠 팝업 버튼을 눌렀을 때
    /// </summary>
    public void OnClickCharacterGacha()
    {
        TMonoSingleton<UIManager>.Instance.Open(UIType.kGachaPopup);
    }

    /// <summary>
    /// select 토글에 체인지 될 시에
    /// </summary>
    /// <param name="isOn"></param>
    public void OnChangeSelectToggle(bool isOn)
    {
        // The sound plays on both on and off changes.
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        // 선택창
        m_selectMiddlePanel.SetActive(isOn);
        m_selectBottomPanel.SetActive(isOn);
    }

    /// <summary>
    /// 컬렉션 토글에 체인지 될 시에
    /// </summary>
    /// <param name="isOn"></param>
    public void OnChangeCollectionToggle(bool isOn)
    {
        // Unlike the select toggle, this plays no sound.
        m_collectionMiddlePanel.SetActive(isOn);
    }
}
