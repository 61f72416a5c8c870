/*
 * Shows one friend's profile and current character in a popup. The caller passes the friend to
 * SetFriendInfo, then opens the popup. Open calls InitializeFriendInfoPopup, which fills every
 * view from that friend and returns false when the character data is missing; in that case the
 * popup is never opened. The character model made during filling is destroyed when the close
 * animation disables the object. The send-heart handler closes the popup and sends a life to the
 * friend's UID, and the home handler records the friend and changes scene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using BPProtocol;
using PelbeLor.Library;

public class UIFriendInfo : UIPopupBase 
{
    //UIs
    RawImage m_userIconImage;
    Text m_userNameText;
    TMPro.TextMeshProUGUI m_userLevelText;
	TMPro.TextMeshProUGUI m_starText;
    Transform m_userCharacterPivot;
    /// <summary>
    /// Holds the character model built by InitializeFriendInfoPopup under the pivot;
    /// aniEventDisableObject destroys it.
    /// </summary>
    GameObject m_characterGO;
    Image m_userCharacterGradeImage;
    TMPro.TextMeshProUGUI m_userCharacterName;
    TMPro.TextMeshProUGUI m_userCharacterBonus;
    TMPro.TextMeshProUGUI m_userCharacterSkillDescription;
    Image m_userCharacterSkillBackground;
    Image m_userCharacterSkillIcon;

    GameObject m_buttonSendLife;
    GameObject m_buttonDisableSendLife;

    Animator m_animator;

    /// <summary>
    /// Set from the friend's UID only after character data has been found, and read by
    /// OnClickSendHeart as the one target of the life request.
    /// </summary>
    string m_UID;
    
	BPProtocol.FriendInfo m_currentFriendInfo;

    /// <summary>
    /// Every lookup uses a fixed child path; if a path no longer matches, FindChild returns null
    /// and the following GetComponent or gameObject access throws.
    /// </summary>
    public override void Initialize()
    {
        m_userNameText = transform.FindChild("FriendInfoPanel/FriendName").GetComponent<Text>();
        m_userLevelText = transform.FindChild("FriendInfoPanel/LevelText").GetComponent<TMPro.TextMeshProUGUI>();
        m_userIconImage = transform.FindChild("FriendInfoPanel/UserIconImage").GetComponent<RawImage>();
        m_userCharacterPivot = transform.FindChild("FriendCharacterPanel/CharacterPivot");
        m_starText = transform.FindChild("FriendInfoPanel/StarText").GetComponent<TMPro.TextMeshProUGUI>();

        m_userCharacterGradeImage = transform.FindChild("FriendCharacterPanel/CharacterGrade").GetComponent<Image>();
        m_userCharacterName = transform.FindChild("FriendCharacterPanel/CharacterName").GetComponent<TMPro.TextMeshProUGUI>();
        m_userCharacterBonus = transform.FindChild("FriendCharacterPanel/BonusContent").GetComponent<TMPro.TextMeshProUGUI>();

        m_userCharacterSkillDescription = transform.FindChild("FriendCharacterPanel/SkillDescription").GetComponent<TMPro.TextMeshProUGUI>();
        m_userCharacterSkillBackground = transform.FindChild("FriendCharacterPanel/SkillBack").GetComponent<Image>();
        m_userCharacterSkillIcon = transform.FindChild("FriendCharacterPanel/SkillBack/SkillIcon").GetComponent<Image>();

        m_buttonSendLife = transform.FindChild("FriendInfoPanel/ButtonSendHeart").gameObject;
        m_buttonDisableSendLife = transform.FindChild("FriendInfoPanel/DisableSendHeart").gameObject;

        m_animator = GetComponent<Animator>();

	}

	/// <summary>
	/// Only stores the reference, so it must be called before Open, which reads
	/// m_currentFriendInfo.
	/// </summary>
	public void SetFriendInfo(BPProtocol.FriendInfo fInfo)
	{
		m_currentFriendInfo = fInfo;
	}

	public bool InitializeFriendInfoPopup()
	{
        // A friend with a null or empty PlatformUID is treated as offline. That friend gets the
        // NPC profile texture of their current character instead of a platform texture, and only
        // the disabled send button is shown.
        bool isOfflineFriend = m_currentFriendInfo.PlatformUID == null || m_currentFriendInfo.PlatformUID.Equals(string.Empty);

        m_userIconImage.texture = isOfflineFriend ? TMonoSingleton<SpriteManager>.Instance.GetNPCProfileTexture(m_currentFriendInfo.CurrentCharacter) : TMonoSingleton<SPASSNSManager>.Instance.GetFriendTexture(m_currentFriendInfo.PlatformUID);

        m_buttonDisableSendLife.SetActive(isOfflineFriend);
        m_buttonSendLife.SetActive(!isOfflineFriend);
        if (!isOfflineFriend)
        {
            // For a platform friend, sending is allowed only when LifeSendFriendInfos has no entry
            // with the same UID. An existing entry swaps in the disabled button.
            bool canSendLife = null == ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos.Find(x => { return x.UID == m_currentFriendInfo.UID; });
            m_buttonDisableSendLife.SetActive(!canSendLife);
            m_buttonSendLife.SetActive(canSendLife);
        }

		// The level label shows LastClearStage; a value of 37 becomes "Lv.37".
		m_userLevelText.text = string.Format("Lv.{0}", m_currentFriendInfo.LastClearStage);
		m_starText.text = string.Format("{0}", m_currentFriendInfo.StarScore);
        m_userNameText.text = ClientDataManager.Instance.GetFriendName(m_currentFriendInfo);

        // Picks the friend's character whose UID equals CurrentCharacter, then looks up its static
        // data by DataID.
        BPProtocol.CharacterInfo cInfo = m_currentFriendInfo.CharacterInfos.Find(x => { return x.UID == m_currentFriendInfo.CurrentCharacter; });
        ElneFen.Logic.CharacterData cData = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(cInfo.DataID);
		// Returning here leaves the name, level, stars and buttons already updated. m_UID, the
		// selected friend and the character model are left unset, and Open does not open the
		// popup.
		if(cData == null)
		{
			return false;
		}

        var sData = TMonoSingleton<LogicDataManager>.Instance.SkillDataStorage.GetSkillData(cData);
		
        m_UID = m_currentFriendInfo.UID;
		
        // Marks this friend as selected in ClientDataManager; OnClickUserHome sets the same value
        // again before switching scenes.
        ClientDataManager.Instance.SetSelectedFriend(m_currentFriendInfo);
        
        // Parented with worldPositionStays false so the model takes the pivot's local position and
        // scale.
        m_characterGO = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(cData.ID);
        m_characterGO.transform.SetParent(m_userCharacterPivot, false);
		m_userCharacterGradeImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(cData.grade);

        // Moves the model's renderers to the OverCharacterUI sorting layer.
        BPUtillity.SetSortingLayer(m_characterGO, SortingLayer.NameToID("OverCharacterUI"));
        //캐릭터 이름
		m_userCharacterName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(cData.name);
		// With bonus 15 the label reads the localized score-bonus text followed by " +15%".
		m_userCharacterBonus.text = string.Format("{0} +{1}%", TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.scorebonus"), cData.bonus);
        // Without skill data, an empty-key icon, the InvokeType.none background and the uppercased
        // "ui.skill.none" string are shown instead.
        if (sData != null)
        {
            m_userCharacterSkillIcon.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(sData.skillIcon);
            m_userCharacterSkillBackground.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(sData.invokeType, true);

            m_userCharacterSkillDescription.text = ElneFen.Logic.CharacterData.GetCharacterDescription(sData);
        }
        else
        {
            //스킬 정보
            m_userCharacterSkillIcon.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(string.Empty);
            m_userCharacterSkillBackground.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(InvokeType.none, true);

            m_userCharacterSkillDescription.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.skill.none").ToUpper();
        }

        return true;
	}

	public override UIType GetUIType()
	{
		return UIType.kFriendInfo;
	}

	public override void Dispose()
	{
	}

	public override void Open()
	{
		// The popup is opened and animated only when filling succeeded.
		if(false == InitializeFriendInfoPopup())
		{
			return;
		}
		base.Open ();
        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);
	}

	public override void Close()
	{
        // Plays the close animation instead of calling base.Close directly.
        ClosePopUp(m_animator, false);
	}
    /// <summary>
    /// Called from the disable animation event; runs the base handling, then destroys the character
    /// model so the next fill starts from an empty pivot.
    /// </summary>
    public override void aniEventDisableObject()
    {
        base.aniEventDisableObject();
        if (m_characterGO != null)
        {
            Destroy(m_characterGO);
        }
    }

    /// <summary>
    /// Closes this popup and shows the success message before the request is sent. The request goes
    /// out only if the message popup opened. Its completion callback switches to the disabled
    /// button so the same friend cannot be sent to again from this view.
    /// </summary>
    public void OnClickSendHeart()
    {
        ClosePopUp(m_animator);
        UIMessagePopUp messagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
        if (messagePopup != null)
        {
            messagePopup.SetMassegePopUp(BPMessageType.kOk,
                TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uiheart.title.1"),
                TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uimessage.sendheart.success"),
                TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"));
            // SendPlatformLife takes a list of UIDs, so the single friend is wrapped in one.
            List<string> friendUIDs = new List<string>();
            friendUIDs.Add(m_UID);

            TMonoSingleton<BPNetworkManager>.Instance.SendPlatformLife(friendUIDs, () =>
            {
                if (messagePopup != null)
                {
                    m_buttonDisableSendLife.SetActive(true);
                    m_buttonSendLife.SetActive(false);
                }
            });
        }
    }

    /// <summary>
    /// Sets the selected friend before ChangeScene so the user-home scene can read which friend to
    /// show.
    /// </summary>
    public void OnClickUserHome()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        ClientDataManager.Instance.SetSelectedFriend(m_currentFriendInfo);
        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kUserHome, null);
    }
}
