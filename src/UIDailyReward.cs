/*
 * Runs the daily roulette popup. InitRoulette fetches a fresh reward list from the server when
 * ClientDataManager says one is due, then opens the popup. Open borrows the currency header in its
 * two-counter layout, puts the stored rewards onto the wheel slots and labels the start button as
 * free or priced. OnClickStart checks that a paid spin is affordable, locks input and asks the
 * server for a spin; on success setRewardInfo fills the result dialog, finds the winning slot and
 * starts rouletteAnimation, which turns the pointer, unlocks input and grants the reward. Closing
 * ends in aniEventDisableObject, which returns the header to its base setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElneFen.Logic;
using BPProtocol;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyReward : UIPopupBase
{
    /// <summary>
    /// Animator state played from its first frame at every spin.
    /// </summary>
    private const string m_kRouletteAni = "RouletteBoard";
    /// <summary>
    /// Slots on the wheel; each one covers 360 / 8 = 45 degrees.
    /// </summary>
    private const int m_kRewardCount = 8;

    /// <summary>
    /// Pointer, turned about Z toward the winning slot.
    /// </summary>
    [SerializeField]
    private Transform m_hiddenHand = default;

    [SerializeField]
    private Animator m_animator = default;
    [SerializeField]
    private Animator m_rouletteBoardAnimator = default;

    [SerializeField]
	private Button m_ButtonClose = default;

    [SerializeField]
    private Button m_ButtonStart = default;

    [SerializeField]
    private Image m_imageRewardItem = default;

    [SerializeField]
    private TextMeshProUGUI m_textReward = default;

    [SerializeField]
    private GameObject m_dialogPanel = default;

    [SerializeField]
    private Image m_priceIcon = default;

    [SerializeField]
    private TextMeshProUGUI m_textButtonStart = default;

    [SerializeField]
    private List<UIDailyRewardItem> m_dailyRewardItems = default;

    [SerializeField]
    private Animator m_resultPanelAnimator = default;

    [SerializeField]
    private GameObject m_description = default;

    [SerializeField]
    private GameObject m_descriptionWithText = default;

    [SerializeField]
    private GameObject m_disableButtonGo = default;

    [SerializeField]
    private TextMeshProUGUI m_textDisableButtonStart = default;


    public override void Initialize()
	{
	}

	public override UIType GetUIType()
	{
		return UIType.kDailyReward;
	}

	public override void Dispose()
	{
	}


    public override bool OnBackPressed()
    {
		// When closing is allowed, a visible result dialog plays its close animation; otherwise
		// the whole popup does. Returns true in every case.
		if (m_ButtonClose.interactable && gameObject.activeSelf)
		{
			if (m_dialogPanel.gameObject.activeSelf)
			{
				m_resultPanelAnimator.Play (AnimatorHash.Close);
				return true;
			}
			else
			{
				m_animator.Play (AnimatorHash.Close);
				return true;
			}
		}

		return true;
    }

    public override void Open()
    {
		// The header switches to two-counter mode and moves above this popup one frame later;
		// aniEventDisableObject restores it.
		gameObject.SetActive (true);
		((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).SetPanelInfo (true);
		((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).SetLastSibliing (transform);

        SetImage();

        // 룰렛돌리기 버튼 텍스트
        SetText();

        // Runs after SetText and replaces its label with the price when the spin is not free.
        updateGetDailyRewardState();
    }

	public override void Close()
	{
		// Ignored during a spin, because OnClickStart makes the close button non-interactable
		// until the spin ends.
		if (m_ButtonClose.interactable)
		{
			m_animator.Play(AnimatorHash.Close);
		}
	}

    public void InitRoulette()
    {
        // Both paths open the popup; the refresh path opens it only after the server reply has
        // stored the new list and expiry time.
        if (ClientDataManager.Instance.NeedDailyRewardRefresh())
        {
            RefreshDailyReward();
        }
        else
        {
            TMonoSingleton<UIManager>.Instance.Open(UIType.kDailyReward);
        }
    }

    private void RefreshDailyReward()
    {
        TMonoSingleton<BPNetworkManager>.Instance.RefreshDailyReward((refreshResult)=>
            {
                ClientDataManager.Instance.DailyRewardInfo = refreshResult.RoulletteList;
                ClientDataManager.Instance.DailyRewardExpireTime = refreshResult.ExpireTime;
                TMonoSingleton<UIManager>.Instance.Open(UIType.kDailyReward);
            },
            (requestType, errorType) =>
             {
                 // On failure the error message gets a callback that closes this popup.
                 Action action = () =>
                 {
                     this.Close();
                 };
                 TMonoSingleton<UIManager>.Instance.OpenErrorMessage("Error", errorType.ToString(), string.Empty, action);
             });
    }

    private void SetImage()
    {
        // Slots are filled only when the list has exactly one entry per slot; otherwise the wheel
        // keeps its earlier contents.
        if (ClientDataManager.Instance.DailyRewardInfo.Count != m_dailyRewardItems.Count)
        {
            return;
        }

        for (int i = 0; i < ClientDataManager.Instance.DailyRewardInfo.Count; i++)
        {
            m_dailyRewardItems[i].SetInformation(ClientDataManager.Instance.DailyRewardInfo[i]);
        }

    }

    private void SetText()
    {
        // 룰렛돌리기
        m_textButtonStart.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("main.ui.dailyreward.freespin");
        m_textDisableButtonStart.text = m_textButtonStart.text;
    }
    
    private void updateGetDailyRewardState()
    {
        // Free spin shows the free label with the plain description; a paid spin shows the price
        // icon and amount from game constants with the text description.
        if (ClientDataManager.Instance.IsDailyRewardFree())
        {
            // 룰렛 돌리기
            m_textButtonStart.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("main.ui.dailyreward.freespin");
            m_textDisableButtonStart.text = m_textButtonStart.text;

            m_description.SetActive(true);
            m_descriptionWithText.SetActive(false);
        }
        else
        {
            // 랜덤으로 뽑기.
            m_priceIcon.sprite = TMonoSingleton<SpriteManager>.Instance.GetPriceTypeSprite(TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.DailyRewardRefreshPriceType);
            m_textButtonStart.text = TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.DailyRewardRefreshPrice.ToString();
            m_textDisableButtonStart.text = m_textButtonStart.text;

            m_description.SetActive(false);
            m_descriptionWithText.SetActive(true);
        }
    }

    #region Event
    public void OnClickOk()
    {
        // Returns from the result dialog to idle by refreshing the label for the next spin and
        // enabling closing and touches again.
        updateGetDailyRewardState();
        m_ButtonClose.interactable = true;
        TMonoSingleton<UIManager>.Instance.TouchEnable();
        m_resultPanelAnimator.Play(AnimatorHash.Close);
    }

    public void OnClickStart()
    {


        // When the player cannot afford a paid spin, the shop opens instead and the popup stays
        // unlocked.
        if (!ClientDataManager.Instance.IsDailyRewardFree())
        {
            if (!ClientDataManager.Instance.CheckBuyAbleCurrency((CurrencyType)TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.DailyRewardRefreshPriceType, TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.DailyRewardRefreshPrice))
            {
                TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup);
                return;
            }
        }

        // Shows the disabled start button and blocks closing and touches until the spin finishes
        // or fails.
        m_ButtonStart.gameObject.SetActive(false);
        m_disableButtonGo.SetActive(true);

        m_ButtonClose.interactable = false;
        TMonoSingleton<UIManager>.Instance.TouchDisable();

        TMonoSingleton<BPNetworkManager>.Instance.GetDailyReward((rewardInfo, resultInfo)=>
            {
                setRewardInfo(rewardInfo,resultInfo);

            },
            (requestType, errorType) => 
             {
                // Failure undoes each lock set above, closes the popup and shows the error with a
                // callback that refreshes the start label.
                m_ButtonClose.interactable = true;
                m_ButtonStart.gameObject.SetActive(true);
                m_disableButtonGo.SetActive(false);

                TMonoSingleton<UIManager>.Instance.TouchEnable();

                Close();

                UIMessagePopUp popup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                if (popup != null)
                {
                    popup.SetMassegePopUp(BPMessageType.kOk, requestType, errorType, TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"), "Cancel", "No", false, (() =>
                    {
                        updateGetDailyRewardState();
                    }), null, null, MessageXButtonType.kOk, false, null);
                }
            });
    }

    /// <summary>
    /// Returns the first slot whose type, id and amount all match, or -1 when none does.
    /// </summary>
    int FindMatchedItem(RewardType rewardType, int typeID, int amount)
    {
        for (int i = 0; i < m_dailyRewardItems.Count; i++)
        {
            if (m_dailyRewardItems[i].IsEqual(rewardType, typeID, amount))
            {
                return i;
            }
        }

        return -1;
    }
    #endregion


    void setRewardInfo(RewardInfo rewardInfo, RewardResultInfo resultInfo)
    {
        string itemName = string.Empty;
        // Picks the result icon and localized name by reward type; kParrot, kPeacock, kResetLucky
        // and unlisted types keep the previous sprite and leave the name empty.
        switch (rewardInfo.RewardType)
        {
            case RewardType.kGold:
                m_imageRewardItem.sprite = TMonoSingleton<SpriteManager>.Instance.DailyRewardItemGold;
                itemName = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("reward.gold");
                break;
            case RewardType.kCash:
                m_imageRewardItem.sprite = TMonoSingleton<SpriteManager>.Instance.DailyRewardItemDiamond;
                itemName = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("reward.cash");
                break;
            case RewardType.kLife:
                m_imageRewardItem.sprite = TMonoSingleton<SpriteManager>.Instance.DailyRewardItemApple;
                itemName = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("reward.life");
                break;
            case RewardType.kParrot:
            case RewardType.kPeacock:
            case RewardType.kResetLucky:
                break;
            case RewardType.kItem:
                m_imageRewardItem.sprite = TMonoSingleton<SpriteManager>.Instance.GetItemSprite((IngameItemType)rewardInfo.TypeID);
                // The key is reward.item. followed by the id, so id 3 looks up reward.item.3.
                itemName = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString($"{"reward.item."}{rewardInfo.TypeID }");
                break;
            default:
                break;
        }
            
        

        // The localized template gets the item name as argument 0 and the amount as argument 1.
        m_textReward.text = string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("main.ui.dailyreward.resultmessage"), itemName, rewardInfo.Amount);

        int index = FindMatchedItem(rewardInfo.RewardType, rewardInfo.TypeID, rewardInfo.Amount);

        var currencyUI = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
        // isInit defaults to true, so only the texts are rewritten and no gain effect plays.
        if (null != currencyUI)
            currencyUI.UpdateCurrency ();

        StartCoroutine(rouletteAnimation(index, rewardInfo, resultInfo));
    }

    IEnumerator rouletteAnimation(int resultValue, RewardInfo rewardInfo, RewardResultInfo resultInfo)
    {

        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIWheelSpin);

        m_rouletteBoardAnimator.Play(m_kRouletteAni, -1, 0f);
        // Slot 3 gives 3 * 360 / 8 = 135 degrees; the arithmetic is integer before it is stored as
        // a float.
        float angle = resultValue * 360 / m_kRewardCount;
        yield return Yielders.WaitForSeconds(1.5f);

        // When no slot matches, the reward replaces slot 0 and list entry 0, and the pointer stays
        // at 0 degrees.
        if (resultValue == -1)
        {
            angle = 0;
            m_dailyRewardItems[0].SetInformation(rewardInfo);
            ClientDataManager.Instance.DailyRewardInfo[0] = rewardInfo;
        }

        float elapsedTime = 0.0f;

        // Turns the pointer linearly from 0 toward the target over about one second of frames.
        while (elapsedTime < 1.0f)
        {
            elapsedTime += Time.deltaTime;
            m_hiddenHand.eulerAngles = new Vector3(0, 0, angle * elapsedTime);
            yield return null;
        }

        // After 5.5 more seconds the dialog appears, the buttons and input are restored, and only
        // then is the reward granted through GiveReward.
        yield return Yielders.WaitForSeconds(5.5f);
        m_dialogPanel.SetActive(true);

        m_ButtonStart.gameObject.SetActive(true);
        m_disableButtonGo.SetActive(false);

        m_ButtonClose.interactable = true;
        TMonoSingleton<UIManager>.Instance.TouchEnable();
        TMonoSingleton<UIManager>.Instance.TouchEnable();

        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIWheelChosen);
        ClientDataManager.Instance.GiveReward (resultInfo);
        updateGetDailyRewardState();
    }

    public override void aniEventDisableObject()
    {
        // Restores the header, hides the popup and dialog, refreshes the main-state buttons, then
        // unregisters from the UI manager and sends the closed event.
        base.aniEventDisableObject();
        ((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).ReturnBaseSetting ();

        gameObject.SetActive (false);
        m_dialogPanel.SetActive(false);
		var mainState = (UIMainState)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState);
		if (mainState != null)
			mainState.RefreshButtons();

        TMonoSingleton<UIManager>.Instance.ClosePopUp(this, false);
        SendClosedEvent();
    }
}
