/*
 * One slot in the combine screen that holds a chosen character. SetUpItemInfo stores the data,
 * shows its grade icon, spawns the character prefab under the pivot and reveals the selected
 * group. UnSelectItem reverses this, and IsSelected depends only on whether data is stored. The
 * cancel button passes the choice back to UICharacterCombine.
 */
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;
using ElneFen.Logic;

public class UICombineSeletedItem : MonoBehaviour
{
    [SerializeField]
    private Image m_gradeImage;
    [SerializeField]
    private GameObject m_selectedGroup;
    [SerializeField]
    private GameObject m_offImage;
    [SerializeField]
    private Transform m_characterPivot;
    [SerializeField]
    private UICharacterCombine m_UIcharacterCombine;

    private GameObject m_characterGo;

    private CharacterData m_characterData;

    public CharacterData ChracterData
    {
        get
        {
            return m_characterData;
        }
    }

    public bool IsSelected
    {
        get
        {
            // A slot counts as selected exactly while character data is stored; UnSelectItem
            // clears the data.
            return m_characterData != null;
        }
    }

    public void SetUpItemInfo(CharacterData cData)
    {
        // cData must not be null, because its grade and ID are read straight away.
        m_characterData = cData;

        m_gradeImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(m_characterData.grade);

        m_characterGo = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(m_characterData.ID);
        // Parented without keeping world position, so the prefab sits at the pivot.
        m_characterGo.transform.SetParent(m_characterPivot, false);
        BPUtillity.SetSortingLayer(m_characterGo, SortingLayer.NameToID("Character"));

        m_selectedGroup.SetActive(true);
    }

    /// <summary>
    /// 캐릭터 조합 선택을 취소
    /// </summary>
    public void OnClickCancel()
    {
        // Passes the stored data and true to the combine screen rather than clearing this slot
        // directly.
        m_UIcharacterCombine.UnSelectCharcterItem(m_characterData, true);
    }

    public void setActiveOffImage(bool isActive)
    {
        m_offImage.SetActive(isActive);
    }

    public void UnSelectItem()
    {
        setActiveOffImage(true);
        m_selectedGroup.SetActive(false);
        m_characterData = null;
        // Clears the data before destroying the spawned object, so IsSelected turns false straight
        // away.
        GameObject.Destroy(m_characterGo);
    }
}
