/*
 * Shows a popup asking the player to rate the game, animated through the Animator that Initialize
 * caches. OK saves that the player has rated and opens the store URL held by UIManager, while
 * Cancel only closes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ElneFen.Logic;
using PelbeLor.Library;
using BPProtocol;
using TMPro;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;


/// <summary>
/// 레이팅 팝업
/// </summary>
public class UIRatingPopup : UIPopupBase
{
    /// <summary>
    /// Cached in Initialize; Open and Close pass it to the base popup animation calls, so
    /// Initialize must run before either.
    /// </summary>
    private Animator m_animator;

    [SerializeField]
    private TextMeshProUGUI m_title;
    [SerializeField]
    private TextMeshProUGUI m_content;
    [SerializeField]
    private TextMeshProUGUI m_textButtonOk;

    public override void Initialize()
    {
        m_animator = GetComponent<Animator>();
    }

    public override void Dispose()
    {

    }

    public override UIType GetUIType() { return UIType.kRatingPopup; }

    public override void Open()
    {
        base.Open();

        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);
    }

    public override void Close()
    {
        ClosePopUp(m_animator);
    }

    /// <summary>
    /// The popup closes first, then the rated state is saved before the store page opens.
    /// </summary>
    public void OnClickOk()
    {
        Close();
        ClientDataManager.Instance.SaveAlreadyRate();
        Application.OpenURL(TMonoSingleton<UIManager>.Instance.StoreURL);
    }

    /// <summary>
    /// Unlike OK, nothing is saved here.
    /// </summary>
    public void OnClickCancel()
    {
        Close();
    }
}
