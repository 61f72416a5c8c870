/*
 * Shows the player's cash, gold and life counters in a header panel that other popups borrow.
 * SetPanelInfo switches between a two-counter layout, with the life button hidden, and a
 * three-counter layout. SetLastSibliing moves the panel above a given UI one frame later, and
 * ReturnPreSetting or ReturnBaseSetting put back the parent, activity, layout and sibling index
 * saved earlier. Initialize must run before ReturnBaseSetting, because it records the base state.
 * UpdateCurrency copies the amounts from ClientDataManager and can play a gain effect, while
 * UpdateLifeInfo redraws at most once per second as an unlimited-life countdown, a regen timer or
 * Max.
 */
using BPProtocol;
using PelbeLor.Library;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UICurrency : UIBase
{
    [SerializeField]
    private GameObject m_LifeButton = default;
    [SerializeField]
    private HorizontalLayoutGroup m_layoutGroup = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_textLife = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_textMinute = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_textSecond = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_textDot = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_textCash = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_textGold = default;

    [SerializeField]
    private GameObject m_unlimitedImageGo = default;

    [SerializeField]
    private Animator m_goldEffectAnimator = default;
    [SerializeField]
    private Animator m_cashEffectAnimator = default;

    int prevLife = 0;
    /// <summary>
    /// Last minute and second written to the timer texts, so digits are reassigned only when they
    /// change; the unlimited-life branch also stores its minutes in prevMinute.
    /// </summary>
    int prevMinute = 0;
    int prevSecond = 0;
    /// <summary>
    /// Set when UpdateLifeInfo gets totalSecond of -1, meaning life is full.
    /// </summary>
    private bool m_isMaxLife = false;
    private int currentMinute;
    private int currentSecond;
    /// <summary>
    /// Start state captured once by Initialize and reapplied by ReturnBaseSetting.
    /// </summary>
    Transform m_baseTransformParent;
    bool m_isBaseActive;
    bool m_isBaseDouble;
    int m_baseSiblingIndex;

    /// <summary>
    /// Whether the two-counter layout is in use now; SetPanelInfo compares the request against it
    /// to decide whether to hide the panel during the switch.
    /// </summary>
    bool m_isCurrentDouble;

    /// <summary>
    /// Snapshot for ReturnPreSetting: activity and layout come from SetPanelInfo, parent and
    /// sibling index from the end-of-frame coroutine.
    /// </summary>
    Transform m_preTransformParent;
    bool m_isPreActive;
    bool m_isPreDouble;
    int m_PreSiblingIndex;
    int hourValue;

    /// <summary>
    /// Seconds value of the last life redraw: Ticks count 100 ns units, so dividing by 10,000,000
    /// gives whole seconds.
    /// </summary>
    long preTimeTick = 0;

    /// <summary>
    /// Layout padding, index 0 for left and 1 for right: 45/90 with three counters, 150/150 with
    /// two.
    /// </summary>
    int[] m_tripleValue = new int[] { 45, 90 };
    int[] m_doubleValue = new int[] { 150, 150 };
    /// <summary>
    /// Days and hours last shown in the unlimited countdown; -1 never matches a real value, so the
    /// first call always draws.
    /// </summary>
    int preDays = -1;
    int preHours = -1;

    public override void Close()
    {

    }

    public override void Dispose()
    {

    }

    public override UIType GetUIType()
    {
        return UIType.kCurrency;
    }

    public override void Initialize()
    {
        // Life button hidden at start means the panel began in the two-counter layout.
        m_baseTransformParent = transform.parent;
        m_isBaseActive = gameObject.activeSelf;
        m_isBaseDouble = !m_LifeButton.activeSelf;
        m_baseSiblingIndex = transform.GetSiblingIndex();
        m_isCurrentDouble = m_isBaseDouble;
    }

    public override void Open()
    {
        UpdateCurrency();
    }

    public void SetPanelInfo(bool isDouble = false)
    {
        // Saves the state in effect before the change, for ReturnPreSetting to restore.
        m_isPreActive = gameObject.activeSelf;
        m_isPreDouble = m_isCurrentDouble;

        // On a real layout change the counters and padding are set while the panel is inactive,
        // and it is shown again at the end.
        if (m_isCurrentDouble != isDouble)
        {
            gameObject.SetActive(false);
        }
        m_isCurrentDouble = isDouble;
        UpdateCurrency();
        // UpdateLifeInfo returns early whenever this button is hidden, so the two-counter layout
        // never shows life.
        m_LifeButton.SetActive(!isDouble);
        m_layoutGroup.padding.left = isDouble ? m_doubleValue[0] : m_tripleValue[0];
        m_layoutGroup.padding.right = isDouble ? m_doubleValue[1] : m_tripleValue[1];

        // Leaves the panel active whatever its earlier state; the Return methods apply the saved
        // activity afterwards.
        gameObject.SetActive(true);
    }

    public void SetLastSibliing(Transform underUI)
    {
        // The coroutine waits for the end of the frame, so the saved parent and index are read
        // then, not at call time.
        StartCoroutine(updateLastSiblingNextFrame(underUI));
    }

    private IEnumerator updateLastSiblingNextFrame(Transform underUI)
    {
        yield return new WaitForEndOfFrame();
        m_preTransformParent = transform.parent;
        m_PreSiblingIndex = transform.GetSiblingIndex();
        // Becomes a sibling of underUI and, as the last child, is drawn after it and so over it.
        transform.SetParent(underUI.parent);
        transform.SetAsLastSibling();
    }
    public void ReturnPreSetting()
    {
        // Copied first because SetPanelInfo overwrites m_isPreActive with the current state.
        bool isPreActive = m_isPreActive;
        SetPanelInfo(m_isPreDouble);
        // SetParent places the panel as the last child, so the saved index is set after it and the
        // saved activity replaces the active state that SetPanelInfo leaves.
        transform.SetParent(m_preTransformParent);
        gameObject.SetActive(isPreActive);
        transform.SetSiblingIndex(m_PreSiblingIndex);
    }

    public void ReturnBaseSetting()
    {
        SetPanelInfo(m_isBaseDouble);
        transform.SetParent(m_baseTransformParent);
        gameObject.SetActive(m_isBaseActive);
        transform.SetSiblingIndex(m_baseSiblingIndex);
    }

    public void UpdateCurrency(bool isInit = true)
    {
        // When isInit is false, the shown numbers are parsed back with the N0 commas removed. If a
        // stored amount is larger, its gain effect plays from its first frame; for example, text
        // 1,250 against stored cash 1300 plays the cash effect.
        if (!isInit)
        {
            int cash = 99999;
            int gold = 999999;
            // When parsing fails, TryParse sets the out value to 0, so any positive stored amount
            // then plays the effect.
            int.TryParse(m_textCash.text.Replace(",", string.Empty), out cash);
            int.TryParse(m_textGold.text.Replace(",", string.Empty), out gold);

            if (cash < ClientDataManager.Instance.Cash)
                m_cashEffectAnimator.Play(AnimatorHash.Show, -1, 0f);

            if (gold < ClientDataManager.Instance.Gold)
                m_goldEffectAnimator.Play(AnimatorHash.Show, -1, 0f);

        }

        // N0 adds group separators and drops decimals, so 12345 shows as 12,345 in cultures that
        // use commas.
        m_textCash.text = ClientDataManager.Instance.Cash.ToString("N0");
        m_textGold.text = ClientDataManager.Instance.Gold.ToString("N0");
    }

    public void UpdateLifeInfo(int life, int totalSecond = -1)
    {
        if (!m_LifeButton.activeSelf)
        {
            return;
        }

        // Calls within the same whole second are ignored, even when they carry a new life value.
        if (preTimeTick == DateTime.UtcNow.Ticks / 10000000)
        {
            return;
        }


        preTimeTick = DateTime.UtcNow.Ticks / 10000000;
        // Unlimited life lasts while its stored UTC expiry is still in the future.
        bool isUnlimited = ClientDataManager.Instance.UnlimitedLife > DateTime.UtcNow;
        m_textLife.gameObject.SetActive(!isUnlimited);
        m_unlimitedImageGo.SetActive(isUnlimited);
        m_textLife.text = string.Format("{0}", life);

        m_isMaxLife = totalSecond == -1;
        // 무제한
        if (isUnlimited)
        {
            // With a day or more left, only days and hours are shown in the dot text, for example
            // 1d 5h. Below a day, hours and minutes fill the two timer fields, for example 02:07.
            // Each branch returns early when its units have not changed.
            TimeSpan timeSpanValue1 = ClientDataManager.Instance.UnlimitedLife - DateTime.UtcNow;
            totalSecond = Convert.ToInt32(timeSpanValue1.TotalSeconds);
            if (timeSpanValue1.Days > 0)
            {
                if (preDays == timeSpanValue1.Days && preHours == timeSpanValue1.Hours)
                    return;

                m_textMinute.gameObject.SetActive(false);
                m_textSecond.gameObject.SetActive(false);
                m_textDot.text = string.Format("{0:D1}d {1}h", timeSpanValue1.Days, timeSpanValue1.Hours);
                preDays = timeSpanValue1.Days;
                preHours = timeSpanValue1.Hours;
            }
            else
            {
                if (preHours == timeSpanValue1.Hours && prevMinute == timeSpanValue1.Minutes)
                    return;

                m_textMinute.gameObject.SetActive(true);
                m_textSecond.gameObject.SetActive(true);
                m_textDot.text = ":";
                m_textMinute.text = string.Format("{0:D2}", timeSpanValue1.Hours);
                m_textSecond.text = string.Format("{0:D2}", timeSpanValue1.Minutes);
                preHours = timeSpanValue1.Hours;
                prevMinute = timeSpanValue1.Minutes;
            }
            return;
        }

        // Regen timer: 125 s shows 02:05; 4000 s gives 66 minutes and 1 hour, so both fields are
        // hidden and 1H is shown.
        m_textMinute.gameObject.SetActive(!m_isMaxLife);
        m_textSecond.gameObject.SetActive(!m_isMaxLife);
        m_textDot.text = m_isMaxLife ? "Max" : ":";

        if (!m_isMaxLife)
        {
            currentMinute = totalSecond / 60;
            hourValue = currentMinute / 60;
            if (hourValue > 0)
            {
                m_textMinute.gameObject.SetActive(false);
                m_textSecond.gameObject.SetActive(false);
                m_textDot.text = string.Format("{0}H", hourValue);
            }
            else
            {
                if (prevMinute != currentMinute)
                {
                    m_textMinute.text = string.Format("{0:D2}", currentMinute);
                    prevMinute = currentMinute;
                }

                currentSecond = totalSecond % 60;
                if (prevSecond != currentSecond)
                {
                    m_textSecond.text = string.Format("{0:D2}", currentSecond);
                    prevSecond = currentSecond;
                }
            }
        }
    }


    public void OnClickLife()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        // When the shop popup is already showing, the click only plays the sound.
        UIShopPopup ui = (UIShopPopup)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kShopPopup);
        if (ui != null && ui.gameObject.activeSelf)
            return;

        TMonoSingleton<UIManager>.Instance.Open(UIType.kNoHeartLeft);
    }

    public void OnClickBuyCash()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        UIShopPopup ui = (UIShopPopup)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kShopPopup);
        if (ui != null && ui.gameObject.activeSelf)
            return;

        // Opens the shop and passes cash to OpenOrderToggle; the coin button does the same with
        // gold.
        var shopUi = (UIShopPopup)TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup);
        shopUi.OpenOrderToggle(CurrencyType.kCash);
    }

    public void OnClickBuyCoin()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        UIShopPopup ui = (UIShopPopup)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kShopPopup);
        if (ui != null && ui.gameObject.activeSelf)
            return;

        var shopUi = (UIShopPopup)TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup);
        shopUi.OpenOrderToggle(CurrencyType.kGold);
    }

    public override bool OnBackPressed()
    {
        return false;
    }
}
