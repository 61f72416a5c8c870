/*
 * Holds the sprite image and count text of one row in the block-count popup.
 */
using BPProtocol;
using PelbeLor.Library;
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class EditorBlockCountItem : MonoBehaviour {

    public Image m_blockImage;
    public TextMeshProUGUI m_textCount;
}
