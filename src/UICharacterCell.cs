/*
 * Shows one character slot in a character grid, with its model, grade art, owned count, skill icon
 * and a selection check. SetCharacterInfo is the entry point: it caches state, rebuilds the model
 * only when the character changes, and then calls the two Update methods. The cell works in two
 * modes. In combine mode it toggles a shared per-row flag array and asks the combine UI to accept
 * or release the character. Otherwise a click opens the character info popup, which can also be
 * opened for a friend's home, where counts and the current character come from the selected
 * friend.
 */
using System;
using ElneFen;
using ElneFen.Logic;
using BPProtocol;
using UnityEngine;
using PelbeLor.Library;
using UnityEngine.UI;
using TMPro;

public class UICharacterCell : MonoBehaviour
{
    [SerializeField]
    private Image       m_gardeBack;            
    [SerializeField]
    private Transform   m_characterModelPivot;      // 캐릭터 생성될 곳
    [SerializeField]
    private GameObject  m_checkSelected;            // 현재 캐릭터만 있는 것만
    [SerializeField]
    private TextMeshProUGUI m_textCount;
    [SerializeField]
    private SpriteRenderer m_rankImage;             // 등급 이미지
    [SerializeField]
    private SpriteRenderer m_skillImage;            //스킬 이미지
    [SerializeField]
    private SpriteRenderer m_skillBack;             //스킬 백그라운드 이미지
    [SerializeField]
    private GameObject m_collectCharacterBack;    


    private GameObject m_characterModel;
    /// <summary>
    /// Last character shown; stays set when a later call passes null, because that path returns
    /// before assigning.
    /// </summary>
    private CharacterData m_characterData;
    private bool m_isCollected;
    /// <summary>
    /// ID of the character whose model is loaded. It starts at 0, so the first call with a real ID
    /// rebuilds the model.
    /// </summary>
    private int m_prevID;
    private Sprite[] m_gradeBackSprites;

    private int m_count;
    private bool m_isCombine = false;
    private UICharacterData m_uicharacterData;
    /// <summary>
    /// Column of this cell within its row (index mod 3), used to index the row's ToggleArray.
    /// </summary>
    private int m_index = 0;

    private bool m_isFriendHome = false;

    public CharacterData CharacterData { get { return m_characterData; } } 
    public void SetCharacterInfo(CharacterData characterData = null, int index = 0, bool isCombine = false, UICharacterData uData = null, bool isFriendHome = false)
    {
        // The cell stays hidden while it is rebuilt and is only shown again at the end, once data
        // was given.
        transform.gameObject.SetActive(false);

        if (m_gradeBackSprites == null)
        {
            // Grade background sprites are read once from the UICharacterList four parents up and
            // cached, so the cell must sit at that depth in the hierarchy.
            m_gradeBackSprites = transform.parent.parent.parent.parent.GetComponent<UICharacterList>().GradeBackSprites;
        }
       
        m_isFriendHome = isFriendHome;

        m_uicharacterData = uData;
        // Row data holds three toggles, so an index of 7 maps to slot 1.
        m_index = index % 3;
        m_isCombine = isCombine;

        // The z offset of each cell grows with its list index.
        transform.localPosition = new Vector3(0, 0, index);

        if (characterData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        m_characterData = characterData;

        // Reused cells keep their model when the same character is assigned again; the model is
        // rebuilt only when the ID changes or no model exists.
        if (m_prevID != m_characterData.ID || m_characterModel == null)
        {
            CreateCharacter();
            m_prevID = m_characterData.ID;
        }


        m_rankImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(m_characterData.grade);
        // Grade is used directly as an index into the background sprite array;
        // UpdateCollectCharacterInfo below may replace it with entry 0.
        m_gardeBack.sprite = m_gradeBackSprites[m_characterData.grade];
        m_checkSelected.gameObject.SetActive(false);

        UpdateCollectCharacterInfo();
        UpdateSelectCharacterInfo();

        gameObject.SetActive(true);
    }

    public void UpdateCollectCharacterInfo()
    {
        if(!m_isFriendHome)
        {
            m_count = ClientDataManager.Instance.GetCharacterCount(m_characterData.ID);
        }
        else
        {
            // In a friend's home each shown character counts as exactly one owned copy. That makes
            // it count as collected and keeps the count label hidden.
            m_count = 1;
        }

        m_isCollected = m_count > 0;

        if (!m_isCollected)
        {
            // Background entry 0 marks a character that is not owned.
            m_gardeBack.sprite = m_gradeBackSprites[0];
        }
        else
        {
            m_textCount.text = string.Format("x{0}", m_count);

            var skillData = TMonoSingleton<LogicDataManager>.Instance.SkillDataStorage.GetSkillData(m_characterData);
            if (skillData != null)
            {
                m_skillImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(skillData.skillIcon);                
                m_skillBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(skillData.invokeType, false);               
            }
            else
            {
                m_skillImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(string.Empty);
                m_skillBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(InvokeType.none, false);
            }

           
            m_gardeBack.sprite = m_gradeBackSprites[m_characterData.grade];
           
        }

        // The "x{n}" label only appears for duplicates, so an owned count of 1 shows no number.
        m_textCount.gameObject.SetActive(m_count >= 2);
        m_skillImage.gameObject.SetActive(m_isCollected);
        m_skillBack.gameObject.SetActive(m_isCollected);
        m_collectCharacterBack.gameObject.SetActive(!m_isCollected);
    }

    public void UpdateSelectCharacterInfo()
    {
        if(m_isCombine)
        {
            m_checkSelected.gameObject.SetActive(m_uicharacterData.ToggleArray[m_index]);
        }
        else
        {
            if(m_isFriendHome)
            {
                // The friend's current character is stored as a UID, so it is looked up among the
                // friend's character infos and compared by DataID.
                var charInfo = ClientDataManager.Instance.SelectedFriend.CharacterInfos.Find(x => x.UID == ClientDataManager.Instance.SelectedFriend.CurrentCharacter);
                m_checkSelected.gameObject.SetActive(m_characterData.ID == charInfo.DataID);
            }
            else
            {
                m_checkSelected.gameObject.SetActive(m_characterData.ID == ClientDataManager.Instance.CurrentCharacter.m_id);
            }
        }
    }

    private void setSpirteRenedererColorRecursively(GameObject go, Color color)
    {
        if (go == null)
            return;

        // Passing true also includes inactive child renderers.
        var spriteRenders = go.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var spriteRender in spriteRenders)
            spriteRender.color = color;
    }

    public void CreateCharacter()
    {
        if (m_characterModel != null)
        {
            Destroy(m_characterModel);
        }

        if (m_characterData == null)
            return;

        // The object returned for this ID is put under the pivot and set to the Character sorting
        // layer; the old model was destroyed above.
        m_characterModel = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(m_characterData.ID);

        m_characterModel.transform.SetParent(m_characterModelPivot, false);
        m_characterModel.transform.localPosition = new Vector3(0, -0.19f, 0);
        BPUtillity.SetSortingLayer(m_characterModel, SortingLayer.NameToID("Character"));
    }

    public void OnClickCharacter()
    {
        if(m_isCombine)
        {
            var characterCombine = (UICharacterCombine)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCharacterCombine);
            // A cell that is already selected is always released. Only a new selection goes
            // through the checks below.
            if (m_uicharacterData.ToggleArray[m_index])
            {
                characterCombine.UnSelectCharcterItem(m_characterData);
            }
            else
            {
                if (!characterCombine.CheckCount())
                {
                    return;
                }


                // A new selection needs at least two owned copies. With none it returns silently;
                // with exactly one it shows a notice popup and stops.
                if (m_count < 1)
                {
                    return;
                }                

                if (m_count < 2)
                {                    
                    var uiMessagePopUp = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                    if (uiMessagePopUp != null)
                    {
                        uiMessagePopUp.SetMassegePopUp(BPMessageType.kOk,
                                                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                                                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("character.popup.combnie.message"),
                                                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"));
                    }

                    return;
                }


                // Characters of legend grade cannot be picked for combining and get their own
                // notice.
                if (m_characterData.grade == (int)CharacterData.Grade.legend)
                {
                    var messagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                    if (messagePopup != null)
                    {
                        messagePopup.SetMassegePopUp(BPMessageType.kOk,
                                                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                                                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("character.popup.combnie.message1"),
                                                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"));
                    }

                    return;
                }

                if (!characterCombine.CheckGrade(m_characterData))
                    return;

                characterCombine.SetChracterSeletedItem(m_characterData);
            }

            // Reached after an unselect or a successful select: the shared toggle flips and the
            // check mark follows it.
            m_uicharacterData.ToggleArray[m_index] = !m_uicharacterData.ToggleArray[m_index];
            m_checkSelected.gameObject.SetActive(m_uicharacterData.ToggleArray[m_index]);
        }
        else
        {   var  uiCarractorInfoPopup = (UICharacterInfoPopup)TMonoSingleton<UIManager>.Instance.Open(UIType.kCharacterInfoPopup);
            if (uiCarractorInfoPopup != null)
            {
                uiCarractorInfoPopup.SetUICharacterInfo(m_characterData, m_isFriendHome);
            }
        }
    }

    public void RemoveCharacterGameObject()
    {
        if(m_characterModel != null)
        {
            Destroy(m_characterModel);
        }
    }
}
