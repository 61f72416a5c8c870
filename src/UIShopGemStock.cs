/*
 * One shop entry that shows a price and runs a purchase in one of two ways. With IAPID above zero
 * it is a real-money product. Start shows the store's localized price, or a saved one when no
 * store metadata exists, and Temp_Purchase sends the purchase through IAPManager on the Google
 * platform. Otherwise the entry is a stock item looked up by TEMPSTOCKID, priced in an in-game
 * currency, and bought after a confirmation popup and a server call. The Set methods fill the
 * highlight, item, bonus and price views and can be called separately from Start.
 */
using BPProtocol;
using ElneFen.Logic;
using System;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class UIShopGemStock : MonoBehaviour
{
    /// <summary>
    /// Highlight kind that SetHighlight asks SpriteManager for.
    /// </summary>
    private ShopHighlight m_shopHighlight;
    #region Initialize

    [SerializeField]
    private Image m_shopHighlightImage;

    [SerializeField]
    private Image m_itemContainerImage;

    [SerializeField]
    private TextMeshProUGUI m_itemContainerText;

    [SerializeField]
    private GameObject m_bonusContainer;
    [SerializeField]
    private Image m_bonusContainerImage;
    [SerializeField]
    private TextMeshProUGUI m_bonusContainerText;

    [SerializeField]
    private GameObject m_bonusTimeContainer;
    [SerializeField]
    private Image m_bonusTimeContainerImage;
    [SerializeField]
    private TextMeshProUGUI m_bonusTimeContainerText;

    /// <summary>
    /// IAP ID
    /// </summary>
    public int IAPID;
    /// <summary>
    /// IAP ID가 0 이하이면 TEMPSTOCKID로 처리합니다. (인게임 아이템 및 재화)
    /// </summary>
    public int TEMPSTOCKID;

    [SerializeField]
    private GameObject m_CurrencyLayout;
    [SerializeField]
    private Image m_currencyType;
    [SerializeField]
    private TextMeshProUGUI m_currencyText;

    [SerializeField]
    private GameObject m_RealCashCurrencyLayout;
    [SerializeField]
    private TextMeshProUGUI m_realcashCurrencyText;

    private int temp_iapDataId = 0;

    public void Initialize()
    {
    }
    #endregion Initialize

    #region Update
    // Use this for initialization
    void Start()
    {
        // Exactly one of the two price layouts is active, matching the branch Temp_Purchase takes
        // for the same IAPID.
        if (IAPID > 0)
        {
            m_CurrencyLayout.SetActive(false);
            m_RealCashCurrencyLayout.SetActive(true);

            // store id by platform
            IAPData iapData = TMonoSingleton<LogicDataManager>.Instance.IAPDataStorage.IAPDataDict[IAPID];
            // The Google store ID is used on every platform here, matching the fixed platform type
            // in Temp_Purchase.
            string storeID = iapData.google;

            ProductMetadata metaData = TMonoSingleton<IAPManager>.Instance.GetMetaData(storeID);
            // Without metadata the price text comes from LoadPriceString; with metadata the live
            // localized price is shown and stored through SavePriceString.
            if (null == metaData)
            {
                m_realcashCurrencyText.text = TMonoSingleton<IAPManager>.Instance.LoadPriceString(storeID, iapData);
            }
            else
            {
                m_realcashCurrencyText.text = metaData.localizedPriceString;
                TMonoSingleton<IAPManager>.Instance.SavePriceString(storeID, metaData.localizedPriceString);
            }
        }
        else
        {
            m_CurrencyLayout.SetActive(true);
            m_RealCashCurrencyLayout.SetActive(false);

            StoreStockData stockData;
            if(false == TMonoSingleton<LogicDataManager>.Instance.StoreStockDataStorage.StoreStockDataDict.TryGetValue(TEMPSTOCKID, out stockData))
            {
                // An unknown stock id leaves the currency layout active with whatever sprite and
                // text it already had.
                return;
            }

            // priceType is an int cast onto CurrencyType; Temp_Purchase uses the same cast to pick
            // the currency it checks.
            m_currencyType.sprite = TMonoSingleton<SpriteManager>.Instance.GetCurrency((CurrencyType)stockData.priceType);
            m_currencyText.text = stockData.priceValue.ToString();
        }
    }

    public void Temp_Purchase()
    {
        if(IAPID > 0)
        {
            IAPPlatformType platFormType = IAPPlatformType.kAppGoogle;

            // The callback gets an error string and a reward result; a null or empty error means
            // success.
            TMonoSingleton<IAPManager>.Instance.IAPReadyRequest(IAPID, platFormType, (string error, RewardResultInfo result) =>
            {
                if(true == string.IsNullOrEmpty(error))
                {
                    // The reward is applied locally before the success popup is shown.
                    ClientDataManager.Instance.GiveReward(result);

                    UIMessagePopUp messagePopup = TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp, 0) as UIMessagePopUp;
                    messagePopup.SetMassegePopUp(
                       BPMessageType.kOk,
                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uimessage.purchase.title1"),
                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uimessage.purchase.success"),
                       TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"),
                       null,
                       null,
                       true,
                       null,
                       null,
                       null,
                       MessageXButtonType.kOk,
                       false);
                }
                else if(error == RequestErrorType.E_PURCHASE_NO.ToString() ||
                            error == RequestErrorType.E_INVALID_MALFORMED.ToString() ||
                            error == RequestErrorType.E_INVALID_INVALID.ToString() ||
                            error == RequestErrorType.E_INVALID_SOFTERR.ToString() ||
                            error == RequestErrorType.E_INVALID_RETRY.ToString() ||
                            error == RequestErrorType.E_INVALID_FRAUD.ToString() ||
                            error == RequestErrorType.E_INVALID_RECURVE.ToString())
                {
                    // The listed purchase and validation errors are matched by their enum names.
                    // They lead to a popup whose message is the raw error code and whose OK
                    // changes to the login scene; any other error gets no popup from this
                    // callback.
                    string errorType = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");

                    string title = error;

                    string btnOK = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok");

                    Action okEvent = () => { TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin); };

                    UIMessagePopUp messagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                    messagePopup.SetMassegePopUp(
                        BPMessageType.kOk,
                        errorType,
                        title,
                        btnOK,
                        "Cancel",
                        "No",
                        true,
                        okEvent);
                }
            });
        }
        else
        {
            StoreStockData stockData;
            // Stock purchases need a StoreStockData row; a missing id does nothing.
            if (false == TMonoSingleton<LogicDataManager>.Instance.StoreStockDataStorage.StoreStockDataDict.TryGetValue(TEMPSTOCKID, out stockData))
            {
                return;
            }

            CurrencyType cType = (CurrencyType)stockData.priceType;
            int cPrice = stockData.priceValue;

            // Affordability is checked before asking for confirmation; holding exactly the price
            // passes, for example 300 coins against a price of 300.
            if (ClientDataManager.Instance.GetCurrency(cType) >= cPrice)
            {
                UIMessagePopUp messagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                if (messagePopup != null)
                {
                    messagePopup.SetMassegePopUp(
                        BPMessageType.kOkAndCancel,
                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.buyitem.confirm"),
                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"),
                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("character.ui.combine.cancel"),
                        "No",
                        true,
                        () =>
                        {
                            // The server call runs from the confirmation popup's callback, and the
                            // local currency is reduced only in its success callback.
                            TMonoSingleton<BPNetworkManager>.Instance.TryStoreStockBuy(TEMPSTOCKID, () => 
                            {
                                ClientDataManager.Instance.DecreaseCurrency(cType, cPrice);

                                // Dice coin rewards bought during a game refresh the game screen's
                                // item info.
                                if (stockData.reward.RewardType == (int)RewardType.kDiceCoin && SceneType.kGame == TMonoSingleton<SceneManager>.Instance.CurrentScene)
                                {
                                    UIGame game = (UIGame)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame);
                                    if (game != null)
                                    {
                                        game.UpdateSetItemInfo();
                                    }
                                }

                                UICurrency currencyUI = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
                                if (currencyUI != null)
                                {
                                    currencyUI.UpdateCurrency(false);
                                }

                                // This reassigns the captured messagePopup, so the confirmation
                                // popup reference is replaced by the new success popup.
                                messagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                                if (messagePopup != null)
                                {
                                    messagePopup.SetMassegePopUp(
                                        BPMessageType.kOk,
                                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uimessage.purchase.title1"),
                                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uimessage.purchase.success"),
                                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"),
                                        null,
                                        null,
                                        true,
                                        null,
                                        null,
                                        null,
                                        MessageXButtonType.kOk,
                                        false);
                                }
                            },
                            (string resultMessage, string errorType) =>
                            {
                                // Server failures pass the result message and error type to
                                // UIManager's common error display, and no currency is deducted.
                                TMonoSingleton<UIManager>.Instance.OpenErrorMessage(resultMessage, errorType);
                            });
                        },
                        null,
                        null,
                        MessageXButtonType.kCancel,
                        false);
                }
            }
            else
            {
                string errorMessage = string.Empty;

                // Cash shortfalls use the gem string; every other currency uses the coin string.
                if (cType == CurrencyType.kCash)
                {
                    errorMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.lack.gem");
                }
                else
                {
                    errorMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.lack.coin");
                }

                // This shortfall popup uses fixed English button labels rather than string bag
                // keys.
                UIMessagePopUp messagePopup = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                if (messagePopup != null)
                {
                    messagePopup.SetMassegePopUp(
                        BPMessageType.kOk,
                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                        errorMessage,
                        "Ok",
                        "Cancel",
                        "No",
                        true);
                }
            }
        }
    }
    #endregion Update

    #region Method
    /// <summary>
    /// A null sprite for the highlight kind hides the highlight image instead of showing an empty
    /// one.
    /// </summary>
    public void SetHighlight()
    {
        Sprite highlightSprite = TMonoSingleton<SpriteManager>.Instance.GetShopHighlightSprite(m_shopHighlight);
        m_shopHighlightImage.sprite = highlightSprite;

        if(null == highlightSprite)
        {
            m_shopHighlightImage.gameObject.SetActive(false);
        }
        else
        {
            m_shopHighlightImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Always shows the item, with the count written as plain digits.
    /// </summary>
    public void SetItemContainer(RewardType rewardType, int count)
    {
        m_itemContainerImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetRewardSprite(rewardType);
        m_itemContainerText.text = count.ToString();
    }

    public void SetBonusContainer(RewardType rewardType, int count)
    {
        // kNone hides the bonus container; any other type shows its sprite and count.
        if(rewardType == RewardType.kNone)
        {
            m_bonusContainer.SetActive(false);
        }
        else
        {
            m_bonusContainer.SetActive(true);

            m_bonusContainerImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetRewardSprite(rewardType);
            m_bonusContainerText.text = count.ToString();
        }
    }

    /// <summary>
    /// Follows the same rule as SetBonusContainer, but the count goes through the localized hour
    /// format string.
    /// </summary>
    public void SetBonusTimeContainer(RewardType rewardType, int count)
    {
        if(rewardType == RewardType.kNone)
        {
            m_bonusTimeContainer.SetActive(false);
        }
        else
        {
            m_bonusTimeContainer.SetActive(true);

            m_bonusTimeContainerImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetRewardSprite(rewardType);
            m_bonusTimeContainerText.text = string.Format(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.store.hourformat"), count);
        }
    }
    #endregion Method

    #region Property
    /// <summary>
    /// Overwrites the real-cash price with plain digits. For an entry with IAPID above zero,
    /// calling this before Start runs lets Start replace it with the store price.
    /// </summary>
    public void SetPrice(int price)
    {
        m_realcashCurrencyText.text = price.ToString();
    }
    #endregion Property
}
