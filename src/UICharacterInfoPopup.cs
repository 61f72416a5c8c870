/*
 * Popup for inspecting one character. It shows grade, name, score bonus, skill and a live model,
 * plus one action button chosen from the character's state. SetUICharacterInfo fills it and must
 * run before OnClickAnimation, which replays clips on the model's Animator. Open and Close drive
 * the popup's own Animator through base class helpers. The model is destroyed when the disable
 * event fires, or at once when switching to the gacha popup.
 */
using DG.Tweening;
using UnityEngine;
using ElneFen.Logic;
using PelbeLor;
using PelbeLor.Library;
using UnityEngine.UI;
using TMPro;

public class UICharacterInfoPopup : UIPopupBase
{
	[SerializeField]
	private TextMeshProUGUI m_textCharacterName;

	[SerializeField]
	private TextMeshProUGUI m_textScoreValue;

	[SerializeField]
	private TextMeshProUGUI m_textSkillValue;

	[SerializeField]
	private Image m_imageSkill;

	[SerializeField]
	private Image m_imageSkillBack;

	[SerializeField]
	private Image m_rankImage;

	[SerializeField]
	private Transform m_characterPivot;

	[SerializeField]
	private GameObject m_buttonSelected;

	[SerializeField]
	private GameObject m_buttonSelect;

	[SerializeField]
	private GameObject m_buttonGacha;

	[SerializeField]
	private GameObject m_buttonOwned;

	/// <summary>
	/// Model shown in the pivot. Each SetUICharacterInfo call replaces it.
	/// </summary>
	private GameObject m_currentCharacterGo;

	/// <summary>
	/// The popup's own Animator, cached in Initialize for the open and close animations.
	/// </summary>
	private Animator m_animator;

	/// <summary>
	/// The model's Animator, cached so OnClickAnimation can replay clips.
	/// </summary>
	private Animator m_characterAnimator;

	private CharacterData m_currentCharacterData;

	public override void Dispose()
	{
	}

	/// <summary>
	/// Destroys the model before the base handling runs, so it does not outlive the hidden popup.
	/// </summary>
	public override void aniEventDisableObject()
	{
		Object.Destroy(m_currentCharacterGo);
		base.aniEventDisableObject();
	}

	public override UIType GetUIType()
	{
		return UIType.kCharacterInfoPopup;
	}

	public override void Initialize()
	{
		m_animator = GetComponent<Animator>();
	}

	public void SetUICharacterInfo(CharacterData cData, bool isFriendCharacter = false)
	{
		m_currentCharacterData = cData;
		// All four buttons are hidden first, then exactly one is shown. A friend's character gets
		// Owned, the current character gets Selected, an unowned one gets Gacha, and any other
		// owned one gets Select.
		m_buttonOwned.SetActive(value: false);
		m_buttonSelected.SetActive(value: false);
		m_buttonGacha.SetActive(value: false);
		m_buttonSelect.SetActive(value: false);
		// The friend check comes first, so a friend's character never shows Select or Gacha, even
		// if the player owns it.
		if (isFriendCharacter)
		{
			m_buttonOwned.SetActive(value: true);
		}
		else if (m_currentCharacterData.ID == ClientDataManager.Instance.CurrentCharacter.m_id)
		{
			m_buttonSelected.SetActive(value: true);
		}
		else if (ClientDataManager.Instance.FindCharacter(m_currentCharacterData.ID) == null)
		{
			m_buttonGacha.SetActive(value: true);
		}
		else
		{
			m_buttonSelect.SetActive(value: true);
		}
		m_rankImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(m_currentCharacterData.grade);
		if (m_currentCharacterGo != null)
		{
			Object.Destroy(m_currentCharacterGo);
		}
		// A fresh model is created on each call, after the old one has been destroyed.
		m_currentCharacterGo = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(m_currentCharacterData.ID);
		m_currentCharacterGo.transform.SetParent(m_characterPivot, worldPositionStays: false);
		m_characterAnimator = m_currentCharacterGo.GetComponentInChildren<Animator>();
		BPUtillity.SetSortingLayer(m_currentCharacterGo, SortingLayer.NameToID("OverCharacterUI"));
		m_textCharacterName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(m_currentCharacterData.name);
		m_textScoreValue.text = string.Format("{0} +{1}%", TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.scorebonus"), m_currentCharacterData.bonus);
		SkillData skillData = TMonoSingleton<LogicDataManager>.Instance.SkillDataStorage.GetSkillData(m_currentCharacterData);
		if (skillData != null)
		{
			m_imageSkill.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(skillData.skillIcon);
			m_imageSkillBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(skillData.invokeType);
			m_textSkillValue.text = CharacterData.GetCharacterDescription(skillData);
		}
		else
		{
			m_imageSkill.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(string.Empty);
			m_imageSkillBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(InvokeType.none);
			m_textSkillValue.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.skill.none").ToUpper();
		}
	}

	public override void Open()
	{
		base.Open();
		OpenAnimationPopup(m_animator, m_kPlayPopupHashID);
	}

	public override void Close()
	{
		ClosePopUp(m_animator, forNextPopup: false);
	}

	public void OnClickSelect()
	{
		Character currentCharacter = ClientDataManager.Instance.GetCurrentCharacter();
		// When there is no current character, 0 is sent as the old character.
		int setCharacter = 0;
		if (currentCharacter != null)
		{
			setCharacter = currentCharacter.m_id;
		}
		TMonoSingleton<BPNetworkManager>.Instance.ChangeCharacter(setCharacter, m_currentCharacterData.ID);
		// Closes through the animated path after the request is sent.
		Close();
	}

	public void OnClickGacha()
	{
		// Skips the close animation. The model is destroyed and the popup hidden at once, before
		// the gacha popup opens.
		ClosePopUp(null);
		Object.Destroy(m_currentCharacterGo);
		base.gameObject.SetActive(value: false);
		TMonoSingleton<UIManager>.Instance.Open(UIType.kGachaPopup);
	}

	public void OnClickAnimation(int playType)
	{
		// Values 1 to 6 map to Idle, Use, Hello, Cry, Happy and Worry, each restarted from
		// normalized time 0. Any other value does nothing.
		switch (playType)
		{
		case 1:
			m_characterAnimator.Play(AnimatorHash.Idle, -1, 0f);
			break;
		case 2:
			m_characterAnimator.Play(AnimatorHash.Use, -1, 0f);
			break;
		case 3:
			m_characterAnimator.Play(AnimatorHash.Hello, -1, 0f);
			break;
		case 4:
			m_characterAnimator.Play(AnimatorHash.Cry, -1, 0f);
			break;
		case 5:
			m_characterAnimator.Play(AnimatorHash.Happy, -1, 0f);
			break;
		case 6:
			m_characterAnimator.Play(AnimatorHash.Worry, -1, 0f);
			break;
		}
	}
}
