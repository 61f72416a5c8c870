/*
 * Shows a text message in a popup and hides it again; Initialzie must run first so the text
 * component is found.
 */
using UnityEngine;
using TMPro;

public class EditorPopUp : MonoBehaviour
{
    private TextMeshProUGUI m_message;

    public void Initialzie()
    {
        m_message = transform.FindChild("MessageBack/Text").GetComponent<TextMeshProUGUI>();
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void SetMassegePopUp(string message="")
    {
        m_message.text = message;
        gameObject.SetActive(true);
    }

    public void OpenAnimationEnd()
    {
    }

    /// <summary>
    /// Hides the popup in the same way Close does.
    /// </summary>
    private void aniEventDisableObject()
    {
        gameObject.SetActive(false);
    }
}
