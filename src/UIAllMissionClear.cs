/*
 * Fills the all-missions-clear row of the mission screen from
 * MissionManager.Instance.AllClearMission. UpdateUI writes the description, the progress and goal
 * numbers and the reward, then hands the same progress values to UpdateRewardButton and
 * UpdateGauge. UpdateRewardButton calls SetRewardButton for the button and the reward text color.
 * TryGetReward is a separate entry point that sends the claim request and does not refresh the
 * row.
 */
using ElneFen.Logic;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TextMesh = TMPro.TextMeshProUGUI;

public class UIAllMissionClear : MonoBehaviour
{
    /// <summary>
    /// Gauge widths in layout units along the horizontal axis. Any nonzero progress shows at least
    /// the minimum width, so a small fraction stays visible.
    /// </summary>
    private const float fillBarWidthMin = 25f;
    private const float fillBarWidthMax = 310f;
    [SerializeField] private Image m_gauge;
    [SerializeField] private TextMesh m_textCurrentMissionDescription;
    [SerializeField] private TextMesh m_textCurrentMissionProgress;
    [SerializeField] private TextMesh m_textMaxMissionProgress;
    [SerializeField] private Image m_allCleared;    //모두 클리어했다는 텍스트
    [SerializeField] private Button m_rewardButton;
    [SerializeField] private Image m_rewardCurrency;
    [SerializeField] private TextMesh m_textRewardValue;
    
    public void UpdateUI()
    {
        // With no mission data loaded there is nothing to show, so the row keeps whatever it last
        // displayed.
        if (MissionManager.Instance.MissionItemDataDict.Count == 0)
        {
            return;
        }

        var column = MissionManager.Instance.AllClearMission;

        m_textCurrentMissionDescription.text = column.GetDescriptionString();
        m_textCurrentMissionProgress.text = column.CurrentMissionProgress.ToString();
        m_textMaxMissionProgress.text = column.MissionData.goalCount.ToString();

        //보상
        m_rewardCurrency.sprite = SpriteManager.Instance.GetRewardSprite((BPProtocol.RewardType)column.MissionData.reward.RewardType, column.MissionData.reward.RewardId, false);
        m_textRewardValue.text = $"x{column.MissionData.reward.RewardAmount}";
        // The button state and the gauge read CurrentMissionProgress and MaxMissionProgress, while
        // the goal label above reads goalCount directly.
        UpdateRewardButton(column.CurrentMissionProgress, column.MaxMissionProgress, column.IsAlreadyCleared);
        
        //Gauge
        UpdateGauge(column.CurrentMissionProgress, column.MaxMissionProgress);
    }

    private void UpdateRewardButton(int cur, int max, bool isAlreadyClear)
    {
        // A claimed reward hides the button and shows the all-cleared image in its place.
        // Otherwise the button is shown and is interactable only when progress has reached the
        // goal, for example 10 of 10 but not 9 of 10.
        if (isAlreadyClear)
        {
            m_rewardButton.gameObject.SetActive(false);
            m_allCleared.gameObject.SetActive(true);
        }
        else
        {
            m_rewardButton.gameObject.SetActive(true);
            m_allCleared.gameObject.SetActive(false);
            if (cur >= max)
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
        // Zero progress hides the bar instead of drawing the minimum width.
        if (cur == 0)
        {
            m_gauge.gameObject.SetActive(false);
        }
        else
        {
            // The width is progress times the maximum width, clamped. For example, 3 of 10 gives
            // 0.3 × 310 = 93. With 1 of 100 the result is 3.1, which is raised to 25. Progress
            // over the goal is capped at 310.
            m_gauge.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Clamp(((float)cur / (float)max * fillBarWidthMax), fillBarWidthMin, fillBarWidthMax));
            m_gauge.gameObject.SetActive(true);
        }
    }

    private void SetRewardButton(bool isInteractable)
    {
        // The reward amount text takes one color when claimable and another when not, so the two
        // states differ even apart from the button.
        m_rewardButton.interactable = isInteractable;
        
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
        BPNetworkManager.Instance.TryGetMissionReward(MissionManager.Instance.AllClearMission.MissionData.ID);
    }
}
