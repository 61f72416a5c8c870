/*
 * Controls one gacha offer panel inside the gacha popup. SetGachaInfo stores the offer's stock
 * data, shows its price and currency icon, and then calls SetButtonState. That method picks the
 * title and button backgrounds from the gacha type, and shows either the paid button or the coupon
 * button depending on how many matching coupons the player holds. OnClickGacha sends a paid draw
 * only when the player can afford the full price, opens the shop otherwise, and sends coupon draws
 * without a local check.
 */
using UnityEngine;
using ElneFen.Logic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine.Purchasing;

using UnityEngine.UI;

public class UIGachaPanel : MonoBehaviour
{

    [SerializeField]
    TMPro.TextMeshProUGUI m_textTitle;
    [SerializeField]
    TMPro.TextMeshProUGUI m_textCouponCount;
    [SerializeField]
    TMPro.TextMeshProUGUI m_textPrice;
    [SerializeField]
    Button m_gachaButton;
    [SerializeField]
    Image m_imageCurrency;
    [SerializeField]
    Button m_freeCouponButton;
    [SerializeField]
    Image m_freeCouponImage;

    /// <summary>
    /// Set by SetGachaInfo and read by SetButtonState and OnClickGacha, so SetGachaInfo has to run
    /// first.
    /// </summary>
    GachaStockData m_stockData;

    public void SetGachaInfo(GachaStockData gData)
    {
        m_stockData = gData;

        m_imageCurrency.sprite = TMonoSingleton<SpriteManager>.Instance.GetCurrency((CurrencyType)gData.priceType);
        m_textPrice.text = gData.priceValue.ToString();

        SetButtonState();
    }

    public void SetButtonState()
    {
        // Only the premium type uses premium styling and the event coupon; every other type falls
        // into the normal branch.
        if (m_stockData.gachaType == (int)CharacterGachaType.premium)
        {
            m_textTitle.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.gacha.premium");
            m_gachaButton.image.sprite = TMonoSingleton<SpriteManager>.Instance.GachaPremiumButtonBG;
            m_freeCouponButton.image.sprite = TMonoSingleton<SpriteManager>.Instance.GachaPremiumButtonBG;
            SetGachaButton(IngameItemType.kItemEventGachaCoupon);
        }
        else
        {
            m_textTitle.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.gacha.normal");
            m_gachaButton.image.sprite = TMonoSingleton<SpriteManager>.Instance.GachaNormalButtonBG;
            m_freeCouponButton.image.sprite = TMonoSingleton<SpriteManager>.Instance.GachaNormalButtonBG;
            SetGachaButton(IngameItemType.kItemNormalGachaCoupon);
        }
    }

    void SetGachaButton(IngameItemType couponType)
    {
        int couponCount = ClientDataManager.Instance.GetItemCount(couponType);
        // A count of zero shows the paid button. Any other count shows the coupon button with that
        // count; for example, 3 coupons shows "3".
        if (couponCount == 0)
        {
            m_gachaButton.gameObject.SetActive(true);
            m_freeCouponButton.gameObject.SetActive(false);
        }
        else
        {
            m_gachaButton.gameObject.SetActive(false);
            m_freeCouponButton.gameObject.SetActive(true);

            m_textCouponCount.text = couponCount.ToString();
        }
    }
    /// <summary>
    /// Both paths play the touch sound. A paid draw checks the full priceValue in the offer's
    /// currency; if that fails, the shop opens on the same currency instead. A coupon draw calls
    /// TryGachaCharacter directly with isCoupon true.
    /// </summary>
    public void OnClickGacha(bool isCoupon)
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);

        if (isCoupon == false)
        {
            if (ClientDataManager.Instance.CheckBuyAbleCurrency((CurrencyType)m_stockData.priceType, m_stockData.priceValue))
            {
                TMonoSingleton<BPNetworkManager>.Instance.TryGachaCharacter(m_stockData, isCoupon, false);
            }
            else
            {
                UIShopPopup shopPopup = (UIShopPopup)TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup);
                shopPopup.OpenOrderToggle((CurrencyType)m_stockData.priceType);
            }
        }
        else
        {
            TMonoSingleton<BPNetworkManager>.Instance.TryGachaCharacter(m_stockData, isCoupon, false);
        }
    }
}
