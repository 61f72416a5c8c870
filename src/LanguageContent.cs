/*
 * Binds one language entry's toggle to a SupportLanguage value, so LanguagePanel can group the
 * toggles, set them, and read which language is checked.
 */
using UnityEngine;
using UnityEngine.UI;
using BPClient.Logic;

public class LanguageContent : MonoBehaviour
{
    [SerializeField]
    private Toggle m_checkImage;
    [SerializeField]
    private Image m_flagImage;
    [SerializeField]
    private Text m_text;

    public SupportLanguage m_language;

    public void SetContent(ToggleGroup toggleGroup)
    {
        // Putting the toggles in one ToggleGroup lets only one language stay checked at a time.
        m_checkImage.group = toggleGroup;
    }

    public void SetToggle(bool value)
    {
        m_checkImage.isOn = value;
    }

    public bool IsOn()
    {
        return m_checkImage.isOn;
    }
}
