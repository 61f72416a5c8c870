/*
 * Shows one decoration in the home shop list. Initialize fills in the texts, picks the masked wall
 * or floor image or the scaled image for wider items, and applies a state; it must run before any
 * other member, because it caches UIUserHome. A state's enum value is used as an index into
 * m_currentStateGos and into the home UI's background sprites. Buying checks the currency, asks
 * for confirmation, then calls the network manager and, on success, refreshes the currency and
 * marks the item collected. If the currency check fails, the shop popup opens instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelbeLor.Library;
using ElneFen.Logic;
using BPProtocol;

public class UIDecorationItem : MonoBehaviour
{
    /// <summary>
    /// A decoration whose UnlockStar equals this value has its star limit hidden and its image
    /// offset fixed.
    /// </summary>
    private const int m_kMaxUnlockStageNum = 9999;
    /// <summary>
    /// Longest side in pixels allowed for a wide item's image.
    /// </summary>
    private const float m_kItemMaxSize = 145.0f;

    [SerializeField]
    private Image m_imageItem;
    [SerializeField]
    private CanvasGroup m_imageWallFloorGroup;
    [SerializeField]
    private Image m_imageWallItem;
    [SerializeField]
    private Image m_imageFloorItem;
    [SerializeField]
    private GameObject m_wallMaskGo;
    [SerializeField]
    private GameObject m_floorMaskGo;

    [SerializeField]
    private Image m_imageItemBack;
    [SerializeField]
    private TextMeshProUGUI m_textItemName;
    [SerializeField]
    private TextMeshProUGUI m_textNeedStarValue;
    [SerializeField]
    private TextMeshProUGUI m_textGoldPrice;
    [SerializeField]
    private TextMeshProUGUI m_textCashPrice;
    /// <summary>
    /// One object per state, indexed by the state's int value.
    /// </summary>
    [SerializeField]
    private GameObject[] m_currentStateGos;
    [SerializeField]
    private GameObject m_starLimitGo;
    [SerializeField]
    private GameObject m_preViewGo;

    private DecorationData m_decoData;
    /// <summary>
    /// States below kUnLock are the owned states here: they get name colour index 1, full opacity
    /// and the preview button.
    /// </summary>
    private DecorationCurrentStatType m_currentStatType;
    private UIUserHome m_uiUserHome;

    public void Initialize(DecorationData dData, Sprite itemSprite, DecorationCurrentStatType dType)
    {
        // For example, DecoID 37 names the object "DecoItem37".
        this.gameObject.name = string.Format("DecoItem{0}", dData.DecoID);
        m_decoData = dData;
        m_currentStatType = dType;
        
        m_uiUserHome = (UIUserHome)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kUserHome);
        // Colour index 1 is used for states below kUnLock and index 0 for the rest.
        m_textItemName.color = m_currentStatType < DecorationCurrentStatType.kUnLock ? m_uiUserHome.DecorationNameColor[1] : m_uiUserHome.DecorationNameColor[0];
        m_textItemName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(m_decoData.NameID);
        // For example, UnlockStar 12 gives "x12 :".
        m_textNeedStarValue.text = string.Format("x{0} :", m_decoData.UnlockStar);
        // N0 adds thousands separators with no decimals, so 12000 becomes "12,000" in an English
        // culture.
        m_textGoldPrice.text = string.Format("{0:N0}", m_decoData.CurrencyValueUnlock);
        m_textCashPrice.text = string.Format("{0:N0}", m_decoData.CurrencyValueOriginal);
        
        // Types above kFlooring are wide objects with their own image. Wall and floor use masked
        // images, so this depends on the DecorationType order.
        bool isWideObject = dData.Type > (int)DecorationType.kFlooring;
        if (isWideObject == false)
        {
            // Any non-wide type other than wallpaper is treated as flooring.
            if (dData.Type == (int)DecorationType.kWallpaper)
            {
                m_imageWallItem.sprite = itemSprite;
                m_wallMaskGo.SetActive(true);
                m_floorMaskGo.SetActive(false);
            }
            else
            {
                m_imageFloorItem.sprite = itemSprite;
                m_wallMaskGo.SetActive(false);
                m_floorMaskGo.SetActive(true);
            }
        }
        else
        {
            m_imageItem.sprite = itemSprite;
            // The sprite's native size is applied first, then reduced if it is too large.
            m_imageItem.SetNativeSize();

            // Items within 145 on both sides keep their native size.
            if (m_imageItem.rectTransform.sizeDelta.x > m_kItemMaxSize || m_imageItem.rectTransform.sizeDelta.y > m_kItemMaxSize)
            {                
                // Scales by the longer side to keep the aspect ratio; for example, 290x100 gives a
                // ratio of 145 / 290 = 0.5 and a size of 145x50.
                float longLength = m_imageItem.rectTransform.sizeDelta.x > m_imageItem.rectTransform.sizeDelta.y ? m_imageItem.rectTransform.sizeDelta.x : m_imageItem.rectTransform.sizeDelta.y;
                float imageRatio = m_kItemMaxSize / longLength;

                m_imageItem.rectTransform.sizeDelta = m_imageItem.rectTransform.sizeDelta * imageRatio;
            }

            // Time-limited items sit higher, at y = 35; all others sit at y = 15.
            m_imageItem.rectTransform.localPosition = new Vector3(0.0f, m_currentStatType == DecorationCurrentStatType.kTimeLimit ? 35 : 15, 0.0f);

            // Overrides the time-limited offset back to 15 when the star limit is hidden.
            if (m_decoData.UnlockStar == m_kMaxUnlockStageNum)
            {
                m_starLimitGo.SetActive(false);
                m_imageItem.rectTransform.localPosition = new Vector3(0.0f, 15, 0.0f);
            }
        }

        // Only one of the two image groups is visible at a time.
        m_imageItem.gameObject.SetActive(isWideObject);
        m_imageWallFloorGroup.gameObject.SetActive(!isWideObject);

        SetCurrentStateType(dType);
    }

    /// <summary>
    /// isGold picks the unlock currency type and value; otherwise the original pair is used.
    /// </summary>
    public void OnClickBuyItem(bool isGold)
    {
        // Cancels any move in progress on the home screen before the purchase starts.
        m_uiUserHome.CancelOpenCurrentItemMove();
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        if (ClientDataManager.Instance.CheckBuyAbleCurrency((CurrencyType)(isGold ? m_decoData.CurrencyTypeUnlock : m_decoData.CurrencyTypeOriginal), (isGold ? m_decoData.CurrencyValueUnlock : m_decoData.CurrencyValueOriginal)))
        {
            // 구매하시겠습니까?
            UIMessagePopUp popupUI = TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp) as UIMessagePopUp;
            // Only an OK action is supplied, so cancelling closes the popup without doing
            // anything.
            if (popupUI != null)
            {
                popupUI.SetMassegePopUp(BPMessageType.kOkAndCancel,
                    TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                    TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.buyitem.confirm"),
                    TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"),
                    TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("character.ui.combine.cancel"),
                    "No",
                    isOver:true,
                    actionOk: () => 
                    {
                        // The purchase itself runs only after OK, through the network manager,
                        // with separate success and failure callbacks.
                        TMonoSingleton<BPNetworkManager>.Instance.BuyDecorationItem(m_decoData, isGold,
                        () =>
                        {
                            // 재화 갱신
                            UICurrency uiCurrency = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
                            uiCurrency.UpdateCurrency(true);

                            // 구매했으니 사용가능 상태로 변경
                            SetCurrentStateType(DecorationCurrentStatType.kCollected);
                            // Lets the home screen update its sorting after a purchase.
                            m_uiUserHome.OnSortingEnableByBuyItem();
                        },
                        (string resultMessage, string errorType) =>
                        {
                            // On failure the item keeps its state and the error message is shown.
                            TMonoSingleton<UIManager>.Instance.OpenErrorMessage(resultMessage, errorType);
                        });
                   }
                );
            }
        }
        else
        {
            // 재화 부족 팝업열기
            UIShopPopup popUI =  TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup) as UIShopPopup;
            // Opens the shop popup at the currency that was short.
            popUI.OpenOrderToggle((CurrencyType)(isGold ? m_decoData.CurrencyTypeUnlock : m_decoData.CurrencyTypeOriginal));
        }
    }

    public void OnClickPlaceDecoration()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIHouseItemSelected);
        m_uiUserHome.CancelOpenCurrentItemMove();

        // 꾸미기 모드 돌입
        m_uiUserHome.OnChangeCharacterToggle(false);
        // Hands this item to the home screen to be placed, after the character toggle has been
        // switched off.
        m_uiUserHome.PlacedDecorationItem(m_decoData, this);
    }

    public void OnClickPreview()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIHouseItemSelected);
        m_uiUserHome.CancelOpenCurrentItemMove();

        // 미리보기 모드 돌입
        m_uiUserHome.OnChangeCharacterToggle(false);
        // The extra true makes the same placement call run as a preview.
        m_uiUserHome.PlacedDecorationItem(m_decoData, this, true);
    }

    public void OnClickReleaseDecoration()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIHouseItemDeselected);
        // Takes effect only when the item is currently placed.
        ReleaseDecoration();

        // 배치 아이템 없는 슬롯 기본 아이템으로 동작
        if (m_decoData.Type <= (int)DecorationType.kFlooring)
        {
            // Wallpaper and flooring slots get their default restored even when ReleaseDecoration
            // changed nothing; wider items do not.
            m_uiUserHome.PlacedDefalutDecoration((DecorationType)m_decoData.Type);
        }
    }

    public void ReleaseDecoration()
    {
        // Releasing an item that is not placed does nothing.
        if (m_currentStatType == DecorationCurrentStatType.kPlaced)
        {
            m_uiUserHome.ReleaseDecorationItem(m_decoData);
            // A released item goes back to collected.
            SetCurrentStateType(DecorationCurrentStatType.kCollected);
        }
    }

    public void SetCurrentStateType(DecorationCurrentStatType dType)
    {
        // All state objects are switched off first, so exactly one stays active afterwards.
        for (int i = 0; i < m_currentStateGos.Length; ++i)
        {
            m_currentStateGos[i].SetActive(false);
        }

        m_currentStatType = dType;
        // m_currentStateGos and DecortaionBack must each have more entries than the highest state
        // value.
        int currentStateIndex = (int)dType;

        Color itemColor = Color.white;
        // States below kUnLock are drawn at 0.7 alpha and all others at full opacity.
        itemColor.a = dType < DecorationCurrentStatType.kUnLock ? 0.7f : 1.0f;
        m_imageItem.color = itemColor;
        // The wall and floor group uses the same alpha through its CanvasGroup.
        m_imageWallFloorGroup.alpha = itemColor.a;

        m_currentStateGos[currentStateIndex].SetActive(true);

        // 미리보기의 경우, 보유중인 아이템만 가능함
        m_preViewGo.SetActive(m_currentStatType < DecorationCurrentStatType.kUnLock);

        // 배경 이미지
        m_imageItemBack.sprite = m_uiUserHome.DecortaionBack[currentStateIndex];
    }
}
