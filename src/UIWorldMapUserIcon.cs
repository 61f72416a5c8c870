using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's picture on the world map overview; the player's own icon has a marker of its own.
/// </summary>
public class UIWorldMapUserIcon : MonoBehaviour
{
	private RawImage m_userImage;
	private GameObject m_myIconBack;

	public void Initialize(bool isMyIcon, Texture2D tex)
	{
		m_userImage = transform.Find("UserImage").GetComponent<RawImage>();
		m_myIconBack = transform.Find("MyIconBack").gameObject;

		m_userImage.texture = tex;
		m_myIconBack.SetActive(isMyIcon);
	}
}
