/*
 * Reward summary popup with five fixed rows, filled from a RewardResultInfo. Initialize caches
 * each row's object and text under PostItemBack/Contents/PostItem0 to PostItem4 and sets the
 * localized title. SetInfo then shows a row only when its reward is present. Rows map in order to
 * life, gold, cash, total item count and character count.
 */
using UnityEngine;
using BPProtocol;
using TMPro;
using PelbeLor.Library;

// 보상을 표시하기 위한 팝업 씬
public class UIPostPopup : UIPopupBase
{
    /// <summary>
    /// Number of reward rows. Initialize expects children PostItem0 to PostItem4 to exist.
    /// </summary>
    const int m_kRewardMax = 5;
    /// <summary>
    /// Count first, then the localized received word: 300 gold with a received string of "received"
    /// gives "x300 received.".
    /// </summary>
    const string m_kReceivedString = "x{0} {1}.";
        
    /// <summary>
    /// Popup Animator
    /// </summary>
    Animator m_animator;

    /// <summary>
    /// Container
    /// </summary>
    TextMeshProUGUI[] m_postTexts;
    GameObject[] m_postObjects;

    /// <summary>
    /// Title Text
    /// </summary>
    TextMeshProUGUI m_textTitle;

    /// <summary>
    /// 초기화 한다.
    /// </summary>
    public override void Initialize()
    {
        m_postTexts = new TextMeshProUGUI[m_kRewardMax];
        m_postObjects = new GameObject[m_kRewardMax];
        m_animator = transform.GetComponent<Animator>();

        for(int i = 0;i < m_kRewardMax;i++)
        {
            m_postObjects[i] = transform.FindChild("PostItemBack/Contents/PostItem" + i).gameObject;
            m_postTexts[i] = transform.FindChild("PostItemBack/Contents/PostItem" + i + "/Text").GetComponent<TextMeshProUGUI>();
        }
        m_textTitle = transform.FindChild("Title/Text").GetComponent<TextMeshProUGUI>();
        m_textTitle.text = LogicDataManager.Instance.StringBagStorage.GetString("uipostpopup.title");
    }

    /// <summary>
    /// 팝업을 닫는다.
    /// </summary>
    public override void Close()
    {
		ClosePopUp(m_animator);
    }

    /// <summary>
    /// 팝업을 연다.
    /// </summary>
    public override void Open()
    {
        base.Open();
        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);
    }

    /// <summary>
    /// 뒤로가기 버튼 처리
    /// </summary>
    /// <returns></returns>
    public override bool OnBackPressed()
    {
        return base.OnBackPressed();
    }

    /// <summary>
    /// Set info how much character will get.
    /// </summary>
    public void SetInfo(RewardResultInfo rewards)
    {
        string receivedString = LogicDataManager.Instance.StringBagStorage.GetString("uipostpopup.received");

        // Hidden rows still get their text, so a zero reward is written as "x0 ..." but is not
        // shown.
        m_postObjects[0].SetActive(rewards.Life != 0);
        m_postTexts[0].text = string.Format(m_kReceivedString, rewards.Life, receivedString);

        m_postObjects[1].SetActive(rewards.Gold != 0);
        m_postTexts[1].text = string.Format(m_kReceivedString, rewards.Gold, receivedString);

        m_postObjects[2].SetActive(rewards.Cash != 0);
        m_postTexts[2].text = string.Format(m_kReceivedString, rewards.Cash, receivedString);

        if(rewards.ItemInfos != null && rewards.ItemInfos.Count != 0)
        {
            m_postObjects[3].SetActive(true);

            int counter = 0;
            foreach(BPProtocol.ItemInfo item in rewards.ItemInfos)
            {
                // Items are summed by Count, not by entry: two items with counts 2 and 3 show x5.
                counter += item.Count;
            }
            m_postTexts[3].text = string.Format(m_kReceivedString, counter, receivedString);
        }
        else
        {
            m_postObjects[3].SetActive(false);
        }

        if(rewards.CharacterInfos != null && rewards.CharacterInfos.Count != 0)
        {
            m_postObjects[4].SetActive(true);
            // Characters are counted by entry, one per CharacterInfo.
            m_postTexts[4].text = string.Format(m_kReceivedString, rewards.CharacterInfos.Count, receivedString);
        }
        else
        {
            m_postObjects[4].SetActive(false);
        }
    }

    /// <summary>
    /// UIType
    /// </summary>
    /// <returns></returns>
    public override UIType GetUIType()
    {
        return UIType.kPostPopup;
    }

    public override void Dispose()
    {
        
    }
}
