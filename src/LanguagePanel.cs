/*
 * Runs the language picker in two steps: toggles only record a pending language, and ApplyLanguage
 * commits it to the string storage. Initialize must run first, because it finds the content object
 * that SetCurrentLanguage walks.
 */
using UnityEngine;
using UnityEngine.UI;
using BPClient.Logic;

public class LanguagePanel : MonoBehaviour
{
    private ToggleGroup m_toggleGroup;
    private GameObject m_contents;
    /// <summary>
    /// Pending choice, compared with the current language when applying.
    /// </summary>
    private SupportLanguage m_toggledLanguage;

    [SerializeField]
    private GameObject m_japanLanguage;

    public void Initialize()
    {
        m_contents = this.transform.FindChild("Panel/Scroll View/Viewport/Content").gameObject;
        m_toggleGroup = GetComponent<ToggleGroup>();

        // Shows the Japanese entry only when Japanese is enabled in the string storage.
        if(StringBagStorage.IsJapanLanguageEnabled)
        {
            m_japanLanguage.SetActive(true);
        }
        else
        {
            m_japanLanguage.SetActive(false);
        }

		// 언어에 맞는 토글을 체크 해줌.
		SetCurrentLanguage();
    }

	public void SetCurrentLanguage()
	{
		// 언어에 맞는 토글을 체크 해줌.
		foreach (Transform child in m_contents.transform)
		{
			// Every child of Content is expected to carry a LanguageContent component.
			LanguageContent content = child.GetComponent<LanguageContent>();
			if (content.m_language == PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage)
			{
				content.SetToggle(true);
			}
			else
			{
				content.SetToggle(false);
			}
		}
	}

    public void ToggleLanguage(LanguageContent toggledContent)
    {
        // Only the toggle being switched on records its language, so the off event from the toggle
        // that was checked before leaves the choice alone.
        if(toggledContent.IsOn())
        {
            m_toggledLanguage = toggledContent.m_language;
        }
	}

    public bool ApplyLanguage()
    {
        // Returns false without changing anything when the pending language already matches the
        // current one, so the caller can tell whether a change happened.
        if(m_toggledLanguage == PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage)
            return false;
                
        PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.ChangeLanguage(m_toggledLanguage);
        return true;
    }

    public void RevertLanguage()
    {
        // Drops any unapplied choice by resetting the pending language to the current one.
        m_toggledLanguage = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage;
    }
}
