/*
 * A UI slot for one character id. Initialize looks up that character's data and its skill, fills
 * in the image, name and skill text, and hides the selection and count widgets. The count methods
 * then redraw the slot: the image stays black while the count is zero or less, and turns white
 * with the count shown when it is positive. OnClick acts only on a positive count and sends the
 * current character's id, or 0, with this slot's id to the network manager.
 */
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;
using TMPro;
using ElneFen.Logic;

public class CharacterSlot : MonoBehaviour
{
    public Image m_characterImage;
    public TextMeshProUGUI m_countText;
    public TextMeshProUGUI m_name;
    public TextMeshProUGUI m_skill;
    public Image m_selection;

    /// <summary>
    /// Starts at 0, so a freshly initialized slot is dark and ignores clicks until its count is
    /// raised.
    /// </summary>
    private int m_count;
    private int m_id;

    public int Count
    {
        get
        {
            return m_count;
        }
    }

    public int ID
    {
        get
        {
            return m_id;
        }
    }

    public void Initialize( int id )
    {        
        m_id = id;
        // Fields of characterData are read with no null check, so id must resolve to existing
        // character data.
        CharacterData characterData = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(m_id);
        SkillData skillData = TMonoSingleton<LogicDataManager>.Instance.SkillDataStorage.GetSkillData(characterData);
        Sprite sprite = TMonoSingleton<SpriteManager>.Instance.GetCharacterSprite(characterData.image);

        if(m_characterImage != null)
        {
            m_characterImage.sprite = sprite;
            m_characterImage.color = Color.black;
            m_characterImage.SetNativeSize();
        }

        if( m_name != null)
        {
            m_name.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(characterData.name);
        }

        // The skill text is optional: it is left untouched when no skill data is found.
        if(skillData != null && m_skill != null)
        {
            m_skill.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(skillData.description);
        }

        if(m_selection != null)
        {
            m_selection.gameObject.SetActive(false);
        }
        
        if(m_countText != null )
        {
            m_countText.gameObject.SetActive(false);
        }
      
    }

    /// <summary>
    /// Unlike Initialize, this requires m_selection to be assigned.
    /// </summary>
    public void SetSelect( bool selected )
    {
        m_selection.gameObject.SetActive(selected);
    }   

    public void AddCount()
    {
        ++m_count;
        RefreshCount();
    }

    public void SetCount(int count)
    {
        m_count = count;
        RefreshCount();
    }

    /// <summary>
    /// No lower bound is enforced; a negative count is shown the same as zero.
    /// </summary>
    public void SubCount()
    {
        --m_count;
        RefreshCount();
    }

    private void RefreshCount()
    {
        // m_characterImage must be assigned here, because this method has no null check for it,
        // unlike Initialize.
        if (m_count <= 0)
        {
            m_characterImage.color = Color.black;
            if (m_countText != null)
            {
                m_countText.gameObject.SetActive(false);
            }
        }
        else
        {
            m_characterImage.color = Color.white;
            if (m_countText != null)
            {
                m_countText.gameObject.SetActive(true);
                m_countText.text = m_count.ToString();
            }
        }
    }

    public void OnClick()
    {
        if( m_count <= 0 )
        {
            return;
        }

        Character selectedCharacter = ClientDataManager.Instance.GetCurrentCharacter();
        //나의 캐릭터 캐릭터를 해제하는 경우 id 0을 보낸다. 
        int originalCharacterId = 0;

        if ( selectedCharacter != null )
        {
            originalCharacterId = selectedCharacter.m_id;
        }

        // Only sends the request; this slot's count and selection don't change here.
        TMonoSingleton<BPNetworkManager>.Instance.ChangeCharacter(originalCharacterId, m_id);
    }
}
