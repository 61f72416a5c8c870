/*
 * Popup that offers extra moves in a stage for gems and grants them after a delay. SetAddMovePopUp
 * must run before Open or Close, because it stores the add-move and close callbacks and computes
 * the price from the continue count. OnAddMoveClick has three outcomes. Inside the stage editor
 * the moves are granted free. With too few gems the shop popup opens. Otherwise the server is
 * asked, and its success callback deducts gems and plays the close. In both granting paths the
 * popup stays active until a delayed callback runs the add-move action and hides it.
 */
using DG.Tweening;
using Facebook.Unity;
using BPProtocol;
using ElneFen.Logic;
using PelbeLor.Library;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIAddMovePopUp : UIPopupBase
{
    private Animator m_animator = null;
    private Action m_onAddMove = null;
    private Action m_onClose = null;
    private Button m_addMoveButton;
    private Button m_closeButton;
    private TextMeshProUGUI m_movePlusFiveTextInButton;
    private TextMeshProUGUI m_requireDiaText;
    private bool m_alreadyUsed = false;
    private int m_continuePrice;

    public override void Open()
    {
        base.Open();
        this.OpenAnimationPopup(this.m_animator, m_kPlayPopupHashID);

        UICurrency currency = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
        currency.SetPanelInfo(true);
        currency.SetLastSibliing(this.transform);

        m_disableWhenAnimationComplete = false;

        m_addMoveButton.interactable = true;
        m_closeButton.interactable = true;

        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIIngameContinuePopup, false);
    }

    public override void Close()
    {
        m_disableWhenAnimationComplete = true;

        m_addMoveButton.interactable = false;
        m_closeButton.interactable = false;

        // m_onClose is called directly, so SetAddMovePopUp must have supplied it.
        this.m_onClose();

        this.ClosePopUp(this.m_animator, false);

        UICurrency currency = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
        currency.ReturnBaseSetting();
    }

    public override bool OnBackPressed()
    {
        // Buttons are disabled once a close or purchase is under way; returning true skips the
        // base handling, so a repeated back press does not close again.
        if(false == m_closeButton.interactable)
        {
            return true;
        }

        m_closeButton.interactable = false;
        m_addMoveButton.interactable = false;

        return base.OnBackPressed();
    }

    public override void Dispose() { }

    public override UIType GetUIType()
    {
        return UIType.kAddMove;
    }

    public override void Initialize()
    {
        this.m_animator = base.GetComponent<Animator>();
        this.m_addMoveButton = this.transform.FindChild("AddMoveButton").GetComponent<Button>();
        this.m_closeButton = this.transform.FindChild("BtCancel").GetComponent<Button>();
        this.m_movePlusFiveTextInButton = this.transform.FindChild("AddMoveButton/TextMeshPro Text").GetComponent<TextMeshProUGUI>();

        m_disableWhenAnimationComplete = false;

        m_requireDiaText = this.transform.FindChild("AddMoveButton/TextCount").GetComponent<TextMeshProUGUI>();
    }

    public void OnAddMoveClick()
    {
        // if in-game editor, not use gem
        if (null != TMonoSingleton<StageEditorManager>.Instance)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIIngameContinue, false);

            m_addMoveButton.interactable = false;
            m_closeButton.interactable = false;
            UIGame game = (UIGame)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame);

            if (game != null)
            {
                game.ShowMoveCountPlusEffect();
            }

            ClosePopUp(m_animator);

            UICurrency currency = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
            currency.ReturnBaseSetting();

            StartCoroutine(BPUtillity.SleepEndEvent(() =>
            {
                m_onAddMove();

                // Only now may the popup hide. Keeping the flag false until here keeps this
                // GameObject active, and Unity stops a component's coroutines when its GameObject
                // is deactivated.
                m_disableWhenAnimationComplete = true;
                aniEventDisableObject();
            }, 1.87f));

            return;
        }

        // is not enough gem
        if (ClientDataManager.Instance.Cash < m_continuePrice)
        {
            TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup, 0);
        }
        else
        {
            // Only a success callback is passed; gem deduction and closing wait for the server's
            // reply.
            TMonoSingleton<BPNetworkManager>.Instance.SendStageContinue(TMonoSingleton<StageManager>.Instance.CurrentStageType, TMonoSingleton<StageManager>.Instance.CurrentStageNum,
                () =>
                {
                    m_addMoveButton.interactable = false;
                    m_closeButton.interactable = false;
                    UIGame game = (UIGame)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame);
                    if (game != null)
                    {
                        game.ShowMoveCountPlusEffect();
                    }

                    TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIIngameContinue, false);

                    ClosePopUp(m_animator);

                    UICurrency currency = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
                    currency.UpdateCurrency(true);

                    ClientDataManager.Instance.DecreaseCurrency(CurrencyType.kCash, m_continuePrice);
                    // The loading overlay stays on until the delayed callback turns it off, just
                    // before the moves are granted.
                    TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

                    currency.ReturnBaseSetting();

                    StartCoroutine(BPUtillity.SleepEndEvent(() =>
                    {
                        TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
                        m_onAddMove();

                        m_disableWhenAnimationComplete = true;
                        aniEventDisableObject();
                    }, 1.87f));
                });
        }
    }

    public void SetAddMovePopUp(int continueCount, Action onAddMove, Action onClose)
    {
        this.m_onAddMove = onAddMove;
        this.m_onClose = onClose;

        // The price doubles with each continue. A base StageContinuePrice of 10 and continueCount
        // 2 give 10 * 4 = 40; the int cast truncates any fraction.
        m_continuePrice = (int)(TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.StageContinuePrice * Mathf.Pow(2, continueCount));
        m_requireDiaText.text = m_continuePrice.ToString();
    }

    public void SetDescriptionText(List<Tile> timeOverBomb, int remainMoves)
    {
        m_movePlusFiveTextInButton.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "game.ui.addmovepopup.moveplustfive");
    }
}
