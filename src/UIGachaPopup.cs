/*
 * Runs the gacha screen: the normal and premium offer panels, and the result view shown after a
 * draw. Open fills both panels with the stock data valid at the current UTC time and puts the
 * currency bar in front. GachaSuccessResult starts a coroutine that plays a start effect and
 * blocks touch for a fixed time. It then builds the result: character model, grade, name, bonus,
 * skill and the one-more prices. The one-more handlers repeat the last draw from
 * m_currentGachaData, either at the discounted price or with a coupon. Close restores the currency
 * bar and refreshes character select when that scene is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using BPProtocol;
using PelbeLor.Library;
using ElneFen.Logic;

public class UIGachaPopup : UIPopupBase 
{
    /// <summary>
    /// Seconds that touch stays blocked for a normal draw, and for a premium draw below grade 4.
    /// </summary>
    private const float GachaEffectTime = 4.23f;
    /// <summary>
    /// Seconds that touch stays blocked for a premium draw of grade 4 or higher.
    /// </summary>
    private const float GachaSEffectTime = 7.22f;

    [SerializeField]
    UIGachaPanel m_promotionPanel;
    [SerializeField]
    UIGachaPanel m_premiumPanel;
    [SerializeField]
    UIGachaPanel m_eventPanel;
    [SerializeField]
    UIGachaPanel m_normalPanel;

    //---------------
    //뽑기 영역
    //---------------
    [SerializeField]
    GameObject m_reusltPanel;
    [SerializeField]
    GameObject m_premiumSEffect;
    [SerializeField]
    GameObject m_premiumEffect;
    [SerializeField]
    GameObject m_normalEffect;

    [SerializeField]
    Image m_imageGrade;
    [SerializeField]
    Image m_skillImage;
    [SerializeField]
    Image m_skillImageBack;
    [SerializeField]
    Image m_imageMoreCurrency;

    [SerializeField]
    TMPro.TextMeshProUGUI m_textCharacterName;
    [SerializeField]
    TMPro.TextMeshProUGUI m_textSkillValue;
    [SerializeField]
    TMPro.TextMeshProUGUI m_textBonusValue;
    
    [SerializeField]
    GameObject m_newImageGo;

    [SerializeField]
    Button m_oneMoreButton;
    [SerializeField]
    TMPro.TextMeshProUGUI m_textOneMoreCurrencyValue;
    [SerializeField]
    TMPro.TextMeshProUGUI m_textOneMoreCurrencyValueBeforeSale;
    [SerializeField]
    TMPro.TextMeshProUGUI m_textOneMoreSalePercentage;

    [SerializeField]
    Button m_couponOneMoreButton;
    [SerializeField]
    Image m_couponOneMoreButtonCoupon;
    [SerializeField]
    TMPro.TextMeshProUGUI m_couponOneMoreButtonCount;

    [SerializeField]
    Transform m_characterPivot;

    /// <summary>
    /// The model of the last drawn character. It is destroyed before the next result is built and
    /// when the result is dismissed.
    /// </summary>
    GameObject m_charcterGo;
    

    /// <summary>
    /// Set at the start of each result coroutine; the one-more handlers reuse it to repeat the same
    /// offer.
    /// </summary>
    GachaStockData m_currentGachaData;
    UICurrency m_uiCurrency;

    [SerializeField]
    GameObject m_gachaStartNormalPrefab;
    /// <summary>
    /// Each start-effect object is instantiated from its prefab on first use, kept as a child of
    /// this popup, and re-activated on later draws.
    /// </summary>
    GameObject m_gachaStartNormalGameObject;
    [SerializeField]
    GameObject m_gachaStartPremiumPrefab;
    GameObject m_gachaStartPremiumGameObject;
    [SerializeField]
    GameObject m_gachaStartSPrefab;
    GameObject m_gachaStartSGameObject;

    public override void Dispose()
    {
    }

    public override void Initialize()
    {
    }

    /// <summary>
    /// Panels are filled before base.Open so they show current data when the popup appears; touch
    /// is enabled at the end.
    /// </summary>
    public override void Open()
    {
        setGahcaPanels();
        base.Open();

        ((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).SetPanelInfo(true);
        ((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).SetLastSibliing(this.transform);

        TMonoSingleton<UIManager>.Instance.TouchEnable();
    }

    void setGahcaPanels()
    {
        // Both offers are chosen from their pools by gacha type and the current UTC time.
        GachaStockData normalGachaStockData = TMonoSingleton<LogicDataManager>.Instance.GachaStockDataStorage.GetGachaDataFromPool((int)CharacterGachaType.normal, System.DateTime.UtcNow);
        GachaStockData premiumGachaStockData = TMonoSingleton<LogicDataManager>.Instance.GachaStockDataStorage.GetGachaDataFromPool((int)CharacterGachaType.premium, System.DateTime.UtcNow);

        m_normalPanel.SetGachaInfo(normalGachaStockData);
        m_premiumPanel.SetGachaInfo(premiumGachaStockData);
    }

    /// <summary>
    /// After the base close, the currency bar returns to its base setting. In the character scene,
    /// the collected-character list is refreshed to include any new draw. Then the object is
    /// deactivated, ClosePopUp runs without an animator, and the rating popup check follows.
    /// </summary>
    public override void Close()
    {
        base.Close();
        ((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).ReturnBaseSetting();
        if(TMonoSingleton<SceneManager>.Instance.CurrentScene == SceneType.kCharacter)
        {
            ((UICharacterSelect)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCharacterSelect)).UpdateCollectCharacter();
        }
        gameObject.SetActive(false);
        ClosePopUp(null, false);
        TMonoSingleton<UIManager>.Instance.CheckRatingPopup();
    }

    public override UIType GetUIType()
    {
        return UIType.kGachaPopup;
    }

    /// <summary>
    /// The coroutine runs synchronously up to its first yield. The two panels are then refreshed
    /// right away, so their coupon counts update while the result effect is still playing.
    /// </summary>
    public void GachaSuccessResult(GachaStockData gData, Character character, bool isNewCharacter)
    {
        StartCoroutine(GachaSuccessResultCoroutine(gData, character, isNewCharacter));

        m_normalPanel.SetButtonState();
        m_premiumPanel.SetButtonState();
    }

    IEnumerator GachaSuccessResultCoroutine(GachaStockData gData, Character character, bool isNewCharacter)
    {
        m_currentGachaData = gData;

        CharacterData cData;
        // An unknown character id ends the coroutine before touch is disabled, so no effect or
        // result appears.
        if (false == TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(character.m_id, out cData))
        {
            yield break;
        }

        // For example, a premium grade-5 draw waits 7.22 seconds. A normal draw waits 4.23 seconds
        // at any grade, because the normal branch does not check grade.
        float waitTime = GachaEffectTime;
        TMonoSingleton<UIManager>.Instance.TouchDisable();
        // The else branch covers premium and any type other than normal; those draws use the event
        // coupon for the one-more button.
        if (gData.gachaType == (int)CharacterGachaType.normal)
        {
            if (m_gachaStartNormalGameObject == null)
            {
                m_gachaStartNormalGameObject = Instantiate(m_gachaStartNormalPrefab);
                m_gachaStartNormalGameObject.transform.SetParent(this.transform);
                
            }
            m_gachaStartNormalGameObject.SetActive(true);
            SetOneMoreButton(IngameItemType.kItemNormalGachaCoupon);
        }
        else
        {
            // Grade 4 and above selects the separate S start effect and the longer wait.
            if (cData.grade >= 4)
            {
                if (m_gachaStartSGameObject == null)
                {
                    m_gachaStartSGameObject = Instantiate(m_gachaStartSPrefab);
                    m_gachaStartSGameObject.transform.SetParent(this.transform);
                }
                m_gachaStartSGameObject.SetActive(true);
                waitTime = GachaSEffectTime;

            }
            else
            {
                if (m_gachaStartPremiumGameObject == null)
                {
                    m_gachaStartPremiumGameObject = Instantiate(m_gachaStartPremiumPrefab);
                    m_gachaStartPremiumGameObject.transform.SetParent(this.transform);
                }
                m_gachaStartPremiumGameObject.SetActive(true);
            }
            SetOneMoreButton(IngameItemType.kItemEventGachaCoupon);
        }

        ((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).UpdateCurrency(true);
        //확률성 팝업이벤트 시 화면 터치 안됨 

        yield return Yielders.WaitForSeconds(waitTime);

        // After the wait, touch is enabled again and the currency bar is moved back in front of
        // this popup.
        TMonoSingleton<UIManager>.Instance.TouchEnable();
        ((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).SetLastSibliing(this.transform);
        m_imageGrade.sprite = TMonoSingleton<SpriteManager>.Instance.GetGradeIconSprite(cData.grade);

        // Removes the previous draw's model so only one character sits under the pivot.
        if (m_charcterGo != null)
        {
            Destroy(m_charcterGo);
        }

        m_charcterGo = TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(cData.ID);
        m_charcterGo.transform.SetParent(m_characterPivot, false);

        BPUtillity.SetSortingLayer(m_charcterGo, SortingLayer.NameToID("OverCharacterUI"));
        m_textCharacterName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(cData.name);
        m_textBonusValue.text = string.Format("{0} +{1}%", TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.scorebonus"), cData.bonus);
        m_imageMoreCurrency.sprite = TMonoSingleton<SpriteManager>.Instance.GetCurrency((CurrencyType)gData.priceType);
        
        SkillData skillData = TMonoSingleton<LogicDataManager>.Instance.SkillDataStorage.GetSkillData(cData);
        if(skillData != null)
        {
            m_skillImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(skillData.skillIcon);
            m_skillImageBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(skillData.invokeType, true);
            m_textSkillValue.text = CharacterData.GetCharacterDescription(skillData);
        }
        else
        {
            m_skillImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillSprite(string.Empty);
            m_skillImageBack.sprite = TMonoSingleton<SpriteManager>.Instance.GetSkillBGSprite(InvokeType.none, true);
            m_textSkillValue.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.skill.none").ToUpper();
        }
        // The one-more button shows the discounted price, the original price and the discount
        // percent from the same stock data.
        m_textOneMoreCurrencyValue.text = gData.priceDiscountValue.ToString();
        m_textOneMoreCurrencyValueBeforeSale.text = gData.priceValue.ToString();
        m_textOneMoreSalePercentage.text = gData.priceDiscountPercent.ToString();

        
        // The new badge appears only when isNewCharacter is true.
        m_newImageGo.SetActive(isNewCharacter);
        m_reusltPanel.SetActive(true);
        TurnOnEffect((CharacterGachaType)gData.gachaType, cData.grade);

        // Plays the Hello state from normalized time 0 on the model's first child Animator, so the
        // greeting restarts for each result.
        Animator characterAnimator = m_charcterGo.GetComponentInChildren<Animator>();
        characterAnimator.Play(AnimatorHash.Hello, -1, 0.0f);

        // High-grade results pass 100 to RaiseRatingPopupChance; Close later calls
        // CheckRatingPopup.
        if (cData.grade >= 4)
        {
            TMonoSingleton<UIManager>.Instance.RaiseRatingPopupChance(100);
        }
    }

    /// <summary>
    /// Mirrors the panel's rule: zero coupons shows the paid one-more button, any other count shows
    /// the coupon button with that count. The coupon icon is premium for the event coupon and
    /// normal otherwise.
    /// </summary>
    void SetOneMoreButton(IngameItemType couponType)
    {
        int couponCount = ClientDataManager.Instance.GetItemCount(couponType);
        if (couponCount == 0)
        {
            m_oneMoreButton.gameObject.SetActive(true);
            m_couponOneMoreButton.gameObject.SetActive(false);
        }
        else
        {
            m_oneMoreButton.gameObject.SetActive(false);
            m_couponOneMoreButton.gameObject.SetActive(true);

            m_couponOneMoreButtonCount.text = couponCount.ToString();
            if(couponType == IngameItemType.kItemEventGachaCoupon)
            {
                m_couponOneMoreButtonCoupon.sprite = TMonoSingleton<SpriteManager>.Instance.GachaPremiumCoupon;
            }
            else
            {
                m_couponOneMoreButtonCoupon.sprite = TMonoSingleton<SpriteManager>.Instance.GachaNormalCoupon;
            }
        }
    }

    /// <summary>
    /// Plays the touch sound, destroys the result model and hides the result panel.
    /// </summary>
    public void OnClickCancelResult()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        Destroy(m_charcterGo);
        m_reusltPanel.SetActive(false);

    }

    /// <summary>
    /// While touch is disabled, back is consumed and ignored. An open result panel is dismissed
    /// first, and only otherwise does the base back handling run.
    /// </summary>
    public override bool OnBackPressed()
    {
        if (TMonoSingleton<UIManager>.Instance.IsTouchDisabled())
        {
            return true;
        }

        if (m_reusltPanel.activeSelf)
        {
            OnClickCancelResult();
            return true;
        }
        else
        {
            return base.OnBackPressed();
        }
    }

    /// <summary>
    /// Affordability is checked against priceDiscountValue, not the full price, and
    /// TryGachaCharacter gets true as its third argument. If the player cannot pay, the shop opens
    /// on the offer's currency.
    /// </summary>
    public void OnClickOneMoreGacha()
    {
        OnClickCancelResult();
        if (ClientDataManager.Instance.CheckBuyAbleCurrency((CurrencyType)m_currentGachaData.priceType, m_currentGachaData.priceDiscountValue))
        {
            TMonoSingleton<BPNetworkManager>.Instance.TryGachaCharacter(m_currentGachaData, false, true);
        }
        else
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);   
            var shopPopup = (UIShopPopup)TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup);
            shopPopup.OpenOrderToggle((CurrencyType)m_currentGachaData.priceType);
        }
        
    }

    /// <summary>
    /// Dismisses the result and requests a coupon draw of the same offer with no local coupon
    /// check.
    /// </summary>
    public void OnClickCouponOneMoreGacha()
    {
        OnClickCancelResult();

        TMonoSingleton<BPNetworkManager>.Instance.TryGachaCharacter(m_currentGachaData, true, false);        
    }

    /// <summary>
    /// Exactly one of the three effects is left active. A normal draw shows the normal effect with
    /// sound 1. Any other type shows the S effect for grade 4 and above or the premium effect below
    /// that, always with sound 3.
    /// </summary>
    public void TurnOnEffect(CharacterGachaType gachaType, int grade)
    {
        if (gachaType == CharacterGachaType.normal) 
        {
            m_normalEffect.SetActive(true);
            m_premiumEffect.SetActive(false);
            m_premiumSEffect.SetActive(false);
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIGachaCharacter1);
        }
        else
        {
            if (grade >= 4) 
            {
                m_normalEffect.SetActive(false);
                m_premiumEffect.SetActive(false);
                m_premiumSEffect.SetActive(true);
            }
            else
            {
                m_normalEffect.SetActive(false);
                m_premiumEffect.SetActive(true);
                m_premiumSEffect.SetActive(false);
                
            }
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIGachaCharacter3);
        }
    }
}
