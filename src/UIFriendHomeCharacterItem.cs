/*
 * Shows one character portrait in a friend's home list. Characters not yet collected are drawn as
 * black silhouettes. The toggle can be used only for a collected character of the player's own,
 * and all items share the given ToggleGroup.
 */
using UnityEngine;
using ElneFen.Logic;
using PelbeLor.Library;
using UnityEngine.UI;

public class UIFriendHomeCharacterItem : MonoBehaviour
{
    [SerializeField]
    private Image m_characterImage;
    [SerializeField]
    private GameObject m_checkImage;
    [SerializeField]
    private Toggle m_toggle;

    public void Initialize(int charID, bool isCollected = false, bool isSelected = false, bool isMyChar = false, ToggleGroup tGroup = null)
    {
        CharacterData cData = TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(charID);
        m_characterImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetCharacterSprite(cData.image);
        // The image is resized to the sprite's own pixel size.
        m_characterImage.SetNativeSize();

        m_characterImage.color = isCollected ? Color.white : Color.black;
        m_toggle.isOn = isSelected;
        // Both conditions must hold, so a friend's collected character can be shown checked but
        // cannot be toggled.
        m_toggle.interactable = isCollected && isMyChar;
        m_toggle.group = tGroup;
    }
}
