/*
 * Popup shown when the player is out of hearts: it shows the time until the next heart, the price
 * of one heart from store data, and buttons for buying, asking friends or logging in. Open does
 * nothing while the shop popup is active; otherwise it sets the buttons, starts a countdown
 * coroutine and puts the currency UI above this popup. Close restores the currency UI. Buying
 * checks the player's currency and either goes through the buy-item popup or opens the shop on the
 * price currency.
 */
using System.Collections;
using System.Linq;
using BPProtocol;
using BPClient;
using TMPro;
using DG.Tweening;
using ElneFen.Logic;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UINoHeartLeft
/// </summary>
public class UINoHeartLeft : UIPopupBase
{
    private Animator m_animator;

    [SerializeField] private TMPro.TextMeshProUGUI m_textSecond;
    [SerializeField] private TMPro.TextMeshProUGUI m_textMinute;

    [SerializeField] private TMPro.TextMeshProUGUI m_textMessage;

    [SerializeField] private GameObject m_textDotGo;

    // りくえぐお苦ボタン
    [SerializeField] private GameObject m_buttonAskFriendGo;
    [SerializeField] private GameObject m_buttonFacebookLoginGo;
    [SerializeField] private GameObject m_buttonBuyItemGo;
    [SerializeField] private GameObject m_buttonDisableItemGo;

    [SerializeField] private Image m_imageCurrency;
    [SerializeField] private TMPro.TextMeshProUGUI m_textCurrencyValue;

    private StoreStockData m_storeStockData;

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Initialize()
    {
        m_animator    = GetComponent<Animator>();

        // Picks the first store entry whose reward is the heart currency; with none, the price
        // icon and text keep their prefab values.
        m_storeStockData    = TMonoSingleton<LogicDataManager>.Instance.StoreStockDataStorage.StoreStockDataDict.FirstOrDefault(x => (x.Value.reward.RewardType == (int)RewardType.kCurrency && x.Value.reward.RewardId == (int)CurrencyType.kHeart)).Value;

        if(m_storeStockData != null){
            CurrencyType priceType    = (CurrencyType)m_storeStockData.priceType;
            m_imageCurrency.sprite = TMonoSingleton<SpriteManager>.Instance.GetCurrency(priceType);
            m_textCurrencyValue.text = m_storeStockData.priceValue.ToString();
        }
    }

    /// <summary>
    /// 解放処理
    /// </summary>
    public override void Dispose()
    {
    }

    public override UIType GetUIType()
    {
        return UIType.kNoHeartLeft;
    }

    /// <summary>
    /// オープン
    /// </summary>
    public override void Open()
    {
        var shopPopup = (UIShopPopup)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kShopPopup);
        // While the shop is showing, opening this popup is skipped entirely.
        if(shopPopup != null && shopPopup.gameObject.activeSelf){
            return;
        }
        
        base.Open();
        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);

        // ライフ情報を表示
        setLifeInfoButtons();

        // ライフが回復する時間を表示
        StartCoroutine(updateLifeTime());

        var currentUI = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
        // Puts the currency panel in the mode set by SetPanelInfo(true) and orders it relative to
        // this popup; Close calls ReturnBaseSetting to undo it.
        currentUI.SetPanelInfo(true);
        currentUI.SetLastSibliing(transform);
    }

    /// <summary>
    /// ライフ関係ボタンを設定する
    /// </summary>
    private void setLifeInfoButtons()
    {
        // Life counts as full only when it equals the configured MaxLife; then the buy button is
        // replaced by its disabled version and the timer is hidden.
        var isLifeFull    = ClientDataManager.Instance.LifeInfo.Value == TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife;
        m_buttonDisableItemGo.SetActive(isLifeFull);

        // ハートを買うボタンの設定
        m_buttonBuyItemGo.SetActive(!m_buttonDisableItemGo.activeSelf);

        // FBでリクェストを送るボタンの設定
        m_buttonAskFriendGo.SetActive(TMonoSingleton<SPASSNSManager>.Instance.IsLogin);

        // FBでログインボタンの設定
        m_buttonFacebookLoginGo.SetActive(!TMonoSingleton<SPASSNSManager>.Instance.IsLogin);

        // 메세지 
        m_textMessage.text = !isLifeFull ? TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.noheartleft.refilltime") : TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.noheartleft.full");


        m_textDotGo.SetActive(!isLifeFull);
        m_textMinute.gameObject.SetActive(!isLifeFull);
        m_textSecond.gameObject.SetActive(!isLifeFull);
    }

    /// <summary>
    /// クローズ
    /// </summary>
    public override void Close()
    {
        StopCoroutine(updateLifeTime());

        var currentUI = (UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
        currentUI.ReturnBaseSetting();

        ClosePopUp(m_animator);
    }

    /// <summary>
    /// ライフ回復情報を更新する。 
    /// </summary>
    private IEnumerator updateLifeTime()
    {
        while(true)
        {
            int lifeValue = ClientDataManager.Instance.LifeInfo.Value;
            // ライフが５で存在している時はロジックを終える
            if(lifeValue == 5)
            {
                m_textMinute.text = "00";
                m_textSecond.text = "00";
                break;
            }

            int totalSecond = ClientDataManager.Instance.GetLifeRemainTime();

            // Remaining seconds split into two-digit minutes and seconds, e.g. 125 gives "02" and
            // "05".
            m_textMinute.text = string.Format("{0:D2}", totalSecond / 60);
            m_textSecond.text = string.Format("{0:D2}", totalSecond % 60);

            // The countdown refreshes every 0.1 seconds.
            yield return Yielders.WaitForSeconds(0.1f);
        }

        setLifeInfoButtons();
    }

    /// <summary>
    /// FBでリクエストを送る。
    /// </summary>
    public void OnClickAskFriends()
    {
        // Closes this popup, then opens the heart UI on its player screen.
        ClosePopUp(m_animator, true);
        var ui    = TMonoSingleton<UIManager>.Instance.Open(UIType.kHeart, (int)UIHeart.UIScreenType.PlayerScreen) as UIHeart;
        if(ui != null)
        {
            ui.SetInfo(true);

        }
    }

    /// <summary>
    /// ハート一つを買うボタンが押された時に呼ばれる
    /// </summary>
    public void OnClickBuyHeart()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);

        // Needs a heart store entry; with enough of the price currency, the popup closes and the
        // buy-item popup buys one heart, with this popup's type passed as a UIType argument.
        if(ClientDataManager.Instance.GetCurrency((CurrencyType)m_storeStockData.priceType) >= m_storeStockData.priceValue){
            Close();

            var ui = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kBuyItemPopUp) as UIBuyItemPopUp;
            if(ui != null){
                ui.SetItemInfo(RewardType.kCurrency, (int)CurrencyType.kHeart, UIType.kNoHeartLeft); 
                ui.OnClickBuytem(1);
            }
        }else{
            // Not enough currency: the shop opens on the tab for the price currency.
            var shopPopup = (UIShopPopup)TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup);
            shopPopup.OpenOrderToggle((CurrencyType)m_storeStockData.priceType);
        }
    }

    /// <summary>
    /// FBログインボタンが押された時に呼ばれる
    /// </summary>
    public void OnClickFBLogin()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        TMonoSingleton<BPNetworkManager>.Instance.FacebookJoin();
    }

    /// <summary>
    /// 무제한 하트 구매버튼 클릭
    /// </summary>
    public void OnBuyUnlimitedHeart()
    {
        // Outside the game scene the popup closes before the shop opens; in the game scene it
        // stays open under the shop.
        if(TMonoSingleton<SceneManager>.Instance.CurrentScene != SceneType.kGame){
            Close();
        }
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        var ui  = TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup) as UIShopPopup;
        ui.OpenOrderToggle(CurrencyType.kCash);
    }
} // class UINoHeartLeft
