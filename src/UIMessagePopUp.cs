/*
 * Shows a titled message with one, two or three buttons and an X button. A caller opens the popup,
 * then calls SetMassegePopUp to set texts, visible buttons and callbacks. Each button handler
 * closes the popup first, then runs its stored action. m_inputDisable is set by Close and cleared
 * by Open or SetMassegePopUp, so clicks arriving while the popup is closing do nothing.
 */
using System;
using UnityEngine;
using TMPro;

using BPClient;
using BPProtocol;

#region 概要説明
/*
 *    使い方
 *    1）画面に置いてOpenPopupを呼び出す 又は直接Open
 *    ２）openしたら　SetMassegePopUp を呼び出す
 */
#endregion

/// <summary>
/// UIMessagePopUp
/// </summary>
public class UIMessagePopUp : UIPopupBase
{
    // アニメーター
    private Animator m_animator;

    // ok,cance,no の実行関数
    private Action    m_actionOk        = null;
    /// <summary>
    /// Each action is replaced on every SetMassegePopUp call, so a null argument clears the
    /// previous one.
    /// </summary>
    private Action    m_actionCancel    = null;
    private Action    m_actionNo        = null;
    private Action    m_actionXbutton    = null;

    // ボタンオブジェクト
    private GameObject m_buttonOk;
    private GameObject m_buttonCancel;
    private GameObject m_buttonNo;
    private GameObject m_xButtonGo;

    // テキスト
    private TextMeshProUGUI m_textOk;
    private TextMeshProUGUI m_textCancel;
    private TextMeshProUGUI m_textNo;

    private TextMeshProUGUI m_title;
    private TextMeshProUGUI m_message;

    // Xボタンの種類
    private MessageXButtonType m_xButtonType;

    // タッチ無効化
    private GameObject m_disabledBack;
    // 入力無効化フラグ
    private bool m_inputDisable;

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Initialize()
    {
        // Fixed child paths; Initialize fails if the prefab lacks any of them.
        m_buttonOk    = transform.FindChild("ButtonGrid/ButtonOk").gameObject;
        m_buttonCancel    = transform.FindChild("ButtonGrid/ButtonCancel").gameObject;
        m_buttonNo    = transform.FindChild("ButtonGrid/ButtonNo").gameObject;

        m_textOk    = m_buttonOk.transform.FindChild("Text").GetComponent<TextMeshProUGUI>();
        m_textCancel    = m_buttonCancel.transform.FindChild("Text").GetComponent<TextMeshProUGUI>();
        m_textNo    = m_buttonNo.transform.FindChild("Text").GetComponent<TextMeshProUGUI>();

        m_message    = transform.FindChild("MessageBack/Text").GetComponent<TextMeshProUGUI>();
        m_title    = transform.FindChild("Title").GetComponent<TextMeshProUGUI>();
        m_disabledBack = transform.FindChild("InputDisabled").gameObject;
        // The input-blocking back starts hidden; SetMassegePopUp's isOver shows it and
        // OffdisabledBack hides it again.
        m_disabledBack.SetActive(false);

        m_animator    = GetComponent<Animator>();
        m_xButtonGo = transform.FindChild("BtCancel").gameObject;
    }

    /// <summary>
    /// 解放処理
    /// </summary>
    public override void Dispose()
    {
    }

    public override UIType GetUIType()
    {
        return UIType.kMessagePopUp;
    }
    
    /// <summary>
    /// オープン
    /// </summary>
    public override void Open()
    {
        base.Open();
        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);

        // Re-enables clicks that a previous Close blocked.
        m_inputDisable    = false;
    }

    /// <summary>
    /// クローズ
    /// </summary>
    public override void Close()
    {
        ClosePopUp(m_animator, false, true);

        // Blocked after Close so a second tap during the close animation cannot run an action
        // again.
        m_inputDisable    = true;
    }

    /// <summary>
    /// メッセージポップアップの設定
    /// </summary>
    /// <param name="mType">表示するボタン情報</param>
    /// <param name="message">メッセージ</param>
    /// <param name="buttonYesText">「チェック」ボタンのテキスト</param>
    /// <param name="buttonCancelText">「中止」ボタンのテキスト</param>
    /// <param name="ButtonNoText">「いいえ」ボタンのテキスト</param>
    /// <param name="actionOk"> 「チェック」ボタンを押した場合に実行する関数</param>
    /// <param name="actionCancel">「中止」ボタンを押した場合に実行する関数</param>
    /// <param name="actionNo">「いいえ」ボタンを押した場合に実行する関数</param>
    /// <param name="XbuttonHide"> Xボタンを非表示にする</param>
    /// <param name="xType"> Xボタンの種類</param>
    public void SetMassegePopUp(
        BPMessageType mType = BPMessageType.kOk,
        string title = "Title",
        string message = "",
        string buttonYesText = "Ok",
        string buttonCancelText = "Cancel",
        string ButtonNoText = "No",
        bool isOver = false,
        Action actionOk = null,
        Action actionCancel = null,
        Action actionNo = null,
        MessageXButtonType xType = MessageXButtonType.kOk,
        bool XbuttonHide = false,
        Action actionXButton = null
        )
    {
        m_inputDisable = false;

        // An mType not covered here leaves the buttons as the previous setup left them.
        switch(mType)
        {
            case BPMessageType.kOk:
                m_buttonOk.SetActive(true);
                m_buttonCancel.SetActive(false);
                m_buttonNo.SetActive(false);
                break;
            case BPMessageType.kOkAndCancel:
                m_buttonOk.SetActive(true);
                m_buttonCancel.SetActive(true);
                m_buttonNo.SetActive(false);
                break;
            case BPMessageType.kOkNoCancel:
                m_buttonOk.SetActive(true);
                m_buttonCancel.SetActive(true);
                m_buttonNo.SetActive(true);
                break;
        }

        m_xButtonGo.SetActive(!XbuttonHide);

        // All three labels are set even for hidden buttons.
        m_textOk.text        = buttonYesText;
        m_textCancel.text    = buttonCancelText;
        m_textNo.text        = ButtonNoText;

        m_message.text        = message;
        m_title.text        = title;

        m_actionOk        = actionOk;
        m_actionCancel        = actionCancel;
        m_actionNo        = actionNo;
        m_actionXbutton    = actionXButton;

        m_xButtonType        = xType;
        // isOver shows the blocker that stops touches on the popup's contents until
        // OffdisabledBack is called.
        m_disabledBack.SetActive(isOver);
    }

    /// <summary>
    /// Okボタン処理
    /// </summary>
    public void OnClickOk()
    {

        if(m_inputDisable){
            return;
        }

        // The popup closes before the action runs; if the action opens this popup again, Open or
        // SetMassegePopUp clears m_inputDisable.
        Close();
        if(m_actionOk != null)
        {
            m_actionOk();
        }
    }

    /// <summary>
    /// キャンセルボタン処理
    /// </summary>
    public void OnClickCancel()
    {
        if(m_inputDisable){
            return;
        }
        Close();
        if(m_actionCancel != null)
        {
            m_actionCancel();
        }
    }

    /// <summary>
    /// Noボタン処理
    /// </summary>
    public void OnClickNo()
    {
        if(m_inputDisable){
            return;
        }
        Close();
        if(m_actionNo != null)
        {
            m_actionNo();
        }
    }

    /// <summary>
    /// disabledBackを非表示にする
    /// </summary>
    public void OffdisabledBack()
    {
        m_disabledBack.SetActive(false);
    }

    public void OnclickXbutton()
    {
        if(m_inputDisable){
            return;
        }

        // Without an X action, xType picks the button handler: kNo and kCancel go to their
        // handlers, kNone does nothing, and kOk or any other value runs OnClickOk.
        if(m_actionXbutton == null)
        {
            if(m_xButtonType == MessageXButtonType.kNone)
            {
                return;
            }
            else if(m_xButtonType == MessageXButtonType.kNo)
            {
                OnClickNo();
            }
            else if(m_xButtonType == MessageXButtonType.kCancel)
            {
                OnClickCancel();
            }
            else
            {
                OnClickOk();
            }
        }
        else
        {
            // Close runs before the X action, as for the other buttons.
            Close();
            m_actionXbutton();
        }
    }

    public override bool OnBackPressed()
    {
        // Always reports the press as handled, so UIManager asks no other UI; with the X button
        // hidden, the press does nothing.
        if(!m_xButtonGo.activeSelf)
        {
            return true;
        }

        OnclickXbutton();

        return true;
    }
}
