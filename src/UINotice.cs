/*
 * Notice panel that NoticeManager fills and animates. SetNotice sets the sprite and two texts and
 * plays the Open state, while Open and Close play their animator states. Initialize must run
 * first, because it fetches the Animator these calls use.
 */
using BPProtocol;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UINotice : UIBase
{
    private Animator m_animator;

    [SerializeField]
    private Image m_contentImage;

    [SerializeField]
    private TextMeshProUGUI m_noticeMessage;

    [SerializeField]
    private TextMeshProUGUI m_noticeDescription;

    public override void Initialize()
    {
        this.m_animator = base.GetComponent<Animator>();
    }

    public override void Dispose()
    {
    }

    public void SetNotice(Sprite sprite, string noticeMessage, string noticeDescription)
    {
        this.m_contentImage.sprite = sprite;
        // Resizes the image to the sprite's pixel size, so icons of different sizes keep their
        // proportions.
        this.m_contentImage.SetNativeSize();
        // Null or empty text clears the field, so text from the previous notice does not remain.
        if (!string.IsNullOrEmpty(noticeMessage))
        {
            this.m_noticeMessage.text = noticeMessage;
        }
        else
        {
            this.m_noticeMessage.text = string.Empty;
        }
        if (!string.IsNullOrEmpty(noticeDescription))
        {
            this.m_noticeDescription.text = noticeDescription;
        }
        else
        {
            this.m_noticeDescription.text = string.Empty;
        }
        this.m_animator.Play(AnimatorHash.Open);
    }

    public override UIType GetUIType()
    {
        return UIType.kNotice;
    }

    public override void Open()
    {
        this.m_animator.Play(AnimatorHash.Open);
    }

    public override void Close()
    {
        this.m_animator.Play(AnimatorHash.Close);
    }
}
