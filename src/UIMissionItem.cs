/*
 * One row of the daily mission list. Setup takes a UIMissionItemData and shows its description,
 * icon, reward and progress. It then calls UpdateGauge for the bar width and UpdateButton for the
 * claimed, claimable or locked state, and UpdateButton goes through SetRewardButton. TryGetReward
 * sends the claim request by mission ID and does not change the row itself.
 */
using ElneFen.Logic;
using BPProtocol;
using PelbeLor.Library;
using ElneFen.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMissionItem : MonoBehaviour
{
    /// <summary>
    /// Width range of the progress bar. Any nonzero progress is drawn at least 25 wide.
    /// </summary>
    private const float fillBarWidthMin = 25f;
    private const float fillBarWidthMax = 310f;

    [SerializeField]
    private TextMeshProUGUI m_textMissionDescription;
    [SerializeField]
    private TextMeshProUGUI m_textRewardValue;
    [SerializeField]
    private TextMeshProUGUI m_textCurrentMissionProgress;
    [SerializeField]
    private TextMeshProUGUI m_textMaxMissionProgress;
    [SerializeField]
    private Image m_fillBar;
    [SerializeField]
    private Image m_imageMissionIcon;
    [SerializeField]
    private Image m_imageRewardImage;
    [SerializeField]
    private Button m_buttonGetReward;
    [SerializeField] 
    private GameObject m_completeButton;

    private UIMissionItemData m_missionData;

    public void Setup(UIMissionItemData data)
    {
        m_missionData = data;
        m_textMissionDescription.text = m_missionData.GetDescriptionString();
        
        Sprite sprite = null;
        // An icon key missing from MissionSpriteDict leaves sprite null, so the icon is cleared
        // rather than keeping the old one.
        SpriteManager.Instance.MissionSpriteDict.TryGetValue(m_missionData.MissionData.icon, out sprite);
        m_imageMissionIcon.sprite = sprite;
        m_imageMissionIcon.SetNativeSize();

        m_imageRewardImage.sprite = SpriteManager.Instance.GetRewardSprite((RewardType)m_missionData.MissionData.reward.RewardType, m_missionData.MissionData.reward.RewardId, false);
        // Shown as "x" plus the amount, for example "x5".
        m_textRewardValue.text = $"x{m_missionData.MissionData.reward.RewardAmount}";

        m_textCurrentMissionProgress.text = m_missionData.CurrentMissionProgress.ToString();
        m_textMaxMissionProgress.text = m_missionData.MaxMissionProgress.ToString();
        
        UpdateGauge(m_missionData.CurrentMissionProgress, m_missionData.MaxMissionProgress);
        UpdateButton(m_missionData.CurrentMissionProgress, m_missionData.MaxMissionProgress, m_missionData.IsAlreadyCleared);
    }

    private void UpdateButton(int currentMissionProgress, int maxMissionProgress, bool isAlreadyCompleted)
    {
        // A claimed mission shows the complete marker instead of the claim button.
        if (isAlreadyCompleted)
        {
            m_completeButton.gameObject.SetActive(true);
            m_buttonGetReward.gameObject.SetActive(false);
        }
        else
        {
            m_completeButton.gameObject.SetActive(false);
            m_buttonGetReward.gameObject.SetActive(true);
            
            // The button is clickable only once progress reaches the goal. For example, 7 of 7 is
            // claimable and 6 of 7 is not.
            if (currentMissionProgress >= maxMissionProgress)
            {
                SetRewardButton(true);
            }
            else
            {
                SetRewardButton(false);
            }
        }
    }

    private void UpdateGauge(int cur, int max)
    {
        if (cur == 0)
        {
            m_fillBar.gameObject.SetActive(false);
        }
        else
        {
            // The bar width scales with progress. For example, 2 of 5 gives 0.4 × 310 = 124. With
            // 1 of 50 the result is 6.2, which is raised to 25.
            m_fillBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Clamp(((float)cur / (float)max * fillBarWidthMax), fillBarWidthMin, fillBarWidthMax));
            m_fillBar.gameObject.SetActive(true);
        }
    }

    private void SetRewardButton(bool isInteractable)
    {
        // The reward text color follows the same state, so it differs even when the button looks
        // alike.
        m_buttonGetReward.interactable = isInteractable;

        if (isInteractable == true)
        {
            m_textRewardValue.color = new Color(70 / 255f, 120 / 255f, 0);
        }
        else
        {
            m_textRewardValue.color = new Color(185 / 255f, 135 / 255f, 54 / 255f);
        }
    }

    public void TryGetReward()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        
        BPNetworkManager.Instance.TryGetMissionReward(m_missionData.MissionData.ID);
    }
}
