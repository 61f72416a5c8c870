/*
 * Shows one character as a gacha or combine result: grade icon, a newly created model under a
 * pivot, name, score bonus and skill. SetInfo rebuilds everything on each call, replaces any
 * earlier model, and ends by showing the popup and playing the greeting animation. OnClikcOk
 * destroys the model and hides the popup.
 */
using UnityEngine;
using ElneFen.Logic;
using PelbeLor;
using PelbeLor.Library;
using UnityEngine.UI;
using TMPro;

public class UICharacterGachaResultPopup : MonoBehaviour
{
	[SerializeField]
	private Image m_imageGrade;

	[SerializeField]
	private Image m_skillImage;

	[SerializeField]
	private Image m_skillImageBack;

	[SerializeField]
	private Image m_imageMoreCurrency;

	[SerializeField]
	private TextMeshProUGUI m_textCharacterName;

	[SerializeField]
	private TextMeshProUGUI m_textSkillValue;

	[SerializeField]
	private TextMeshProUGUI m_textBonusValue;

	[SerializeField]
	private GameObject m_newImageGo;

	[SerializeField]
	private TextMeshProUGUI m_textOk;

	[SerializeField]
	private TextMeshProUGUI m_textOneMoreCurrencyValue;

	[SerializeField]
	private Transform m_characterPivot;

	/// <summary>
	/// Model created by SetInfo. It is destroyed by the next SetInfo call or by OnClikcOk.
	/// </summary>
	private GameObject m_charcterGo;

	/// <summary>
	/// Last price data passed to SetInfo.
	/// </summary>
	private GachaStockData m_currentGachaData;

	public void SetInfo(CharacterData cData, GachaStockData gData = null, bool isNewCharacter = false)
	{
		// Destroys the earlier model so repeated results do not stack up under the pivot.
		if (m_charcterGo != null)
		{
			Object.Destroy(m_charcterGo);
		}
		(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency) as UICurrency).SetLastSibliing(transform);
		m_imageGrade.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(cData.grade);
		m_charcterGo = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(cData.ID);
		m_charcterGo.transform.SetParent(m_characterPivot, worldPositionStays: false);
		BPUtillity.SetSortingLayer(m_charcterGo, SortingLayer.NameToID("OverCharacterUI"));
		m_textCharacterName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(cData.name);
		m_textBonusValue.text = string.Format("{0} +{1}%", TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.scorebonus"), cData.bonus);
		// Without gData, the one-more price icon and amount keep whatever an earlier call set.
		if (gData != null)
		{
			m_currentGachaData = gData;
			m_imageMoreCurrency.sprite = TMonoSingleton<SpriteManager>.Instance.GetCurrency((BPProtocol.CurrencyType)gData.priceType);
			m_textOneMoreCurrencyValue.text = gData.priceValue.ToString();
		}
		SkillData skillData = TMonoSingleton<LogicDataManager>.Instance.SkillDataStorage.GetSkillData(cData);
		// A character without skill data gets the empty icon, the InvokeType.none background and
		// the upper-cased "none" text.
		if (skillData != null)
		{
			m_skillImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(skillData.skillIcon);
			m_skillImageBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(skillData.invokeType);
			m_textSkillValue.text = CharacterData.GetCharacterDescription(skillData);
		}
		else
		{
			m_skillImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(string.Empty);
			m_skillImageBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(InvokeType.none);
			m_textSkillValue.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.skill.none").ToUpper();
		}
		// The new badge shows only when the caller passes isNewCharacter. The combine screen does
		// not pass it.
		m_newImageGo.SetActive(isNewCharacter);
		// Shown before the Animator lookup, which finds only active components. The character
		// prefab must have an Animator in its children. Play restarts Hello from time 0.
		base.gameObject.SetActive(value: true);
		m_charcterGo.GetComponentInChildren<Animator>().Play(AnimatorHash.Hello, -1, 0f);
		(TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency) as UICurrency).UpdateCurrency(isInit: false);
	}

	public void OnClikcOk()
	{
		Object.Destroy(m_charcterGo);
		base.gameObject.SetActive(value: false);
	}
}
