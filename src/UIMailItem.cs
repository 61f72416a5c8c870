/*
 * Pooled scroll row for one mail entry. Setup binds a UIMailData: it resolves title and
 * description either through the string bag or as raw text, picks the sender image, shows the
 * reward, and resets the countdown cache. Update redraws the remaining-time label only when its
 * shown units change, and switches it once to an expired string. OnClickItem claims the mail
 * through BPNetworkManager, or only removes it locally when it has expired. Removal goes through
 * UIMainState.DeleteMailItem.
 */
using System;
using System.Collections.Generic;
using ElneFen.Logic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.UI;
using TextMesh = TMPro.TextMeshProUGUI;

public class UIMailItem : PooledScrollRectElement<UIMailData>{
    [SerializeField] private RawImage m_senderImage;
    [SerializeField] private Image m_itemImage;
    [SerializeField] private TextMesh m_textTitle;
    [SerializeField] private TextMesh m_textDescription;
    [SerializeField] private TextMesh m_textItemValue;
    [SerializeField] private TextMesh m_textTime;
    [SerializeField] private Text m_textUserName;

    private UIMailData m_currentData;

    /// <summary>
    /// Last values written to the time label, used to skip redundant text updates each frame.
    /// </summary>
    private int preDays, preHours, preMinutes, preSeconds;
    private TimeSpan remainTime;

    /// <summary>
    /// Set once the expired text is shown. It also tells OnClickItem to skip the network claim.
    /// </summary>
    private bool isShowExpired;

    public override void Setup(int placement, List<UIMailData> allData)
    {
        // An out-of-range placement leaves the row bound to its previous data.
        if (placement < 0 || placement >= allData.Count)
            return;

        m_currentData = allData[placement];

        // A pooled row may have been a friend mail before, so both title widgets are reset first.
        m_textTitle.gameObject.SetActive(true);
        m_textUserName.gameObject.SetActive(false);
        
        switch (m_currentData.PostInfo.TitleType)
        {
            case StringType.STR_KEY:    //StringBag에 있는 문자열.
                m_textTitle.text = LogicDataManager.Instance.StringBagStorage.GetString(m_currentData.PostInfo.Title);
                break;
            case StringType.FRIEND_NAME:
                m_textTitle.gameObject.SetActive(false);
                m_textUserName.gameObject.SetActive(true);
                // For friend mails, Title holds the friend identifier rather than display text,
                // and the same value picks the sender texture below.
                m_textUserName.text = ClientDataManager.Instance.GetFriendName(m_currentData.PostInfo.Title);
                break;
            default: //ACTUAL_TEXT - 변환하지 않은 실제 문자열.
                m_textTitle.text = m_currentData.PostInfo.Title;
                break;
        }

        //설명
        m_textDescription.text = m_currentData.PostInfo.DescriptionType == StringType.STR_KEY
            ? LogicDataManager.Instance.StringBagStorage.GetString(m_currentData.PostInfo.Description)
                : m_currentData.PostInfo.Description;

        //보낸 사람 이미지
        m_senderImage.texture = m_currentData.PostInfo.PostType == PostType.Friend
            ? ClientDataManager.Instance.GetFriendPostTexture(m_currentData.PostInfo.Title)
            : SpriteManager.Instance.GetDefalutNPCProfileTexture();
        
        //아이템 수량
        m_textItemValue.text = $"{m_currentData.PostInfo.Reward.Amount}";
        m_itemImage.sprite = SpriteManager.Instance.GetRouletteRewardSprite(m_currentData.PostInfo.Reward.RewardType, m_currentData.PostInfo.Reward.TypeID);

        // -1 never matches a real remaining-time component, so the first Update after a rebind
        // always writes the label.
        preDays = -1;
        preHours = -1;
        preMinutes = -1;
        preSeconds = -1;

        // Reset so a reused row can show the expired text again for its new mail.
        isShowExpired = false;
    }
    
    void Update()
    {
        if (m_currentData != null)
        {
            if (m_currentData.PostInfo.ExpiredTime > DateTime.UtcNow)
            {
                remainTime = m_currentData.PostInfo.ExpiredTime - DateTime.UtcNow;

                // The two largest nonzero units are shown. For example, 2 d 5 h 10 m gives "02d
                // 05h", 3 h 7 m gives "03h 07m", and 4 m 30 s gives "04m 30s".
                if (remainTime.Days > 0)
                {
                    // The text is only rewritten when one of the two shown units changes, so the
                    // day tier updates hourly and the last tier every second.
                    if (preDays == remainTime.Days && preHours == remainTime.Hours)
                        return;

                    m_textTime.text = $"{remainTime.Days:D2}d {remainTime.Hours:D2}h";
                    preDays = remainTime.Days;
                    preHours = remainTime.Hours;
                }
                else if (remainTime.Hours > 0)
                {
                    if (preHours == remainTime.Hours && preMinutes == remainTime.Minutes)
                        return;

                    m_textTime.text = $"{remainTime.Hours:D2}h {remainTime.Minutes:D2}m";
                    preHours = remainTime.Hours;
                    preMinutes = remainTime.Minutes;
                }
                else
                {
                    if (preMinutes == remainTime.Minutes && preSeconds == remainTime.Seconds)
                        return;

                    m_textTime.text = $"{remainTime.Minutes:D2}m {remainTime.Seconds:D2}s";
                    preMinutes = remainTime.Minutes;
                    preSeconds = remainTime.Seconds;
                }
            }
            else if(isShowExpired == false)
            {
                m_textTime.text = LogicDataManager.Instance.StringBagStorage.GetString("ui.mail.expired");
                isShowExpired = true;
            }
        }
    }

    public void OnClickItem()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);

        List<string> list = new List<string>();
        list.Add(m_currentData.PostInfo.UID);

        // The expiry state comes from the last Update, not from a fresh check of the clock.
        if (isShowExpired == false)
        {
            var currentLife = ClientDataManager.Instance.LifeInfo.Value;
            // A life reward that would push life above MaxLife is refused locally with a popup,
            // and no request is sent.
            if (m_currentData.PostInfo.Reward.RewardType == RewardType.kLife)
            {
                currentLife = currentLife + m_currentData.PostInfo.Reward.Amount;
                if (currentLife > LogicDataManager.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife)
                {
                    var messagePopup =
                        UIManager.Instance.Open(UIType.kMessagePopUp) as UIMessagePopUp;

                    messagePopup.SetMassegePopUp
                    (BPMessageType.kOk,
                        LogicDataManager.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                        LogicDataManager.Instance.StringBagStorage.GetString("common.ui.noheartleft.full"),
                        LogicDataManager.Instance.StringBagStorage.GetString("common.ui.ok"),
                        "Cancel", "No", false, null, null, null, MessageXButtonType.kOk);
                    return;
                }
            }
            
            BPNetworkManager.Instance.SendPostReceive(list,
                rewards =>
                {
                    UIMainState uiMainState = UIManager.Instance.GetUI(UIType.kMainState) as UIMainState;
                    if (uiMainState != null)
                    {
                        // The row is removed only after the server accepts, and the returned
                        // rewards are granted next. A failure leaves the mail in the list and
                        // shows the error instead.
                        uiMainState.DeleteMailItem(m_currentData);
                    }

                    ClientDataManager.Instance.GiveReward(rewards);
                }, delegate(string resultMessage, string errorType)
                {
                    UIManager.Instance.OpenErrorMessage(resultMessage, errorType, string.Empty);
                });
        }
        else
        {
            // Expired mail is just removed from the list, with no server call.
            UIMainState uiMainState = UIManager.Instance.GetUI(UIType.kMainState) as UIMainState;
            if (uiMainState != null)
            {
                uiMainState.DeleteMailItem(m_currentData);
            }
        }
    }
}
