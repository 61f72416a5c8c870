/*
 * Shows one character inside a collection row, as an owned or an unowned portrait plus a grade
 * icon and a name tag that appears only while pressed. SetInfo does all the work: it hides the
 * cell for null data, decides owned state from the client's character count, and sizes and places
 * the name background by text length.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElneFen.Logic;
using BPProtocol;
using PelbeLor.Library;

public class UICharacterColletionCell : MonoBehaviour
{
    [SerializeField]
    private Image m_imageEnableCharacter;
    [SerializeField]
    private Image m_imageDisableCharacter;
    [SerializeField]
    private Image m_imageGrade;

    [SerializeField]
    private GameObject      m_charcterNameGroupGo;
    [SerializeField]
    private TextMeshProUGUI m_textName;

    [SerializeField]
    private Image m_nameBackImage;
    [SerializeField]
    private Image m_nameBackTailImage;

    /// <summary>
    /// Read by UICharacterCollectionItem to decide whether the collection is complete.
    /// </summary>
    public bool m_isCollected;
    public CharacterData m_characterData;

    public void SetInfo(CharacterData cData)
    {
        m_characterData = cData;
        gameObject.SetActive(cData != null);

        if (cData == null)
        {
            return;
        }

        // Both portraits use the same sprite; only the one that matches the owned state is active.
        m_imageDisableCharacter.sprite = TMonoSingleton<SpriteManager>.Instance.GetCharacterSprite(cData.ID);
        m_imageDisableCharacter.SetNativeSize();

        m_imageEnableCharacter.sprite = TMonoSingleton<SpriteManager>.Instance.GetCharacterSprite(cData.ID);
        m_imageEnableCharacter.SetNativeSize();

        int count = ClientDataManager.Instance.GetCharacterCount(cData.ID);

        m_isCollected = count > 0;

        m_imageDisableCharacter.gameObject.SetActive(!m_isCollected);
        m_imageEnableCharacter.gameObject.SetActive(m_isCollected);

        m_charcterNameGroupGo.SetActive(false);


        m_textName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(cData.name);

        var textNameLength = m_textName.text.Length;
        // Names of up to 20 characters use a 160x60 background centered at x 0. The reset is
        // needed because a reused cell may still hold the shifted position of the wide layout.
        if (textNameLength <= 20)
        {
            m_nameBackImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 160);
            m_nameBackImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
            m_nameBackImage.transform.localPosition = new Vector3(0, m_nameBackImage.transform.localPosition.y,0);
            m_nameBackTailImage.transform.localPosition = new Vector3(0, m_nameBackTailImage.transform.localPosition.y, 0);
        }
        else
        {
            // Longer names get a 300-wide background. When the name's parent lies left of x -150
            // in world space, the background moves 60 right and the tail 60 left; otherwise both
            // keep their previous positions.
            m_nameBackImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 300);
            m_nameBackImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);

            var transPosX = m_textName.transform.parent.transform.position.x;
            if (transPosX < -150)
            {                
                m_nameBackImage.transform.localPosition = new Vector3(60, m_nameBackImage.transform.localPosition.y, 0);
                m_nameBackTailImage.transform.localPosition = new Vector3(-60, m_nameBackTailImage.transform.localPosition.y,0);
            }
        }

        // Grade is used directly as an index into the SpriteManager's grade icon array.
        m_imageGrade.sprite = TMonoSingleton<SpriteManager>.Instance.GradeIconSprites[cData.grade];
    }

    public void UpdateCollection()
    {
        if (m_characterData == null)
            return;

        // Re-runs SetInfo with the stored data so owned state and name layout are refreshed.
        SetInfo(m_characterData);
    }

    public void OnMouseDown()
    {
        // The name tag is shown only between mouse down and mouse up on this cell.
        m_charcterNameGroupGo.SetActive(true);
    }

    public void OnMouseUp()
    {
        m_charcterNameGroupGo.SetActive(false);
    }
}
