/*
 * Fills one achievement row from a UIAchievementItemData. It sets text, icons, a progress bar, and
 * either a claim button or a completed marker. It also shows or hides the row based on its clear
 * state and its prerequisite. Setup does all the display work in one pass, and TryGetReward sends
 * the claim request for the row's achievement ID.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using PelbeLor.Library;

public class UIAchievementItem : MonoBehaviour {
    
    [SerializeField]
    private TextMeshProUGUI         m_textMissionDescription;
    [SerializeField]
    private TextMeshProUGUI         m_textRewardValue;
    [SerializeField]
    private TextMeshProUGUI         m_textCurrentMissionProgress;
    [SerializeField]
    private TextMeshProUGUI         m_textMaxMissionProgress;
    [SerializeField]
    private Image                   m_fillBar;
    [SerializeField]
    private Image                   m_imageMissionIcon;
    [SerializeField]
    private Image                   m_imageRewardImage;
    [SerializeField]
    private Button                  m_buttonGetReward;
    [SerializeField]
    private GameObject              m_completeButton;
    private UIAchievementItemData   m_achievementData = null; 
    /// <summary>
    /// Bar width range in UI units: any nonzero progress shows at least 25, and full progress or
    /// more shows 310.
    /// </summary>
    private const float             fillBarWidthMin = 25f;
    private const float             fillBarWidthMax = 310f;

    public void Setup(UIAchievementItemData achievementItemData)
    {
        m_achievementData = achievementItemData;

        m_textMissionDescription.text = m_achievementData.GetDescriptionString();

        Sprite missionSprite = null;
        // A missing icon key leaves the sprite null, which is then assigned.
        SpriteManager.Instance.MissionSpriteDict.TryGetValue(m_achievementData.AchievementData.icon, out missionSprite);

        m_imageMissionIcon.sprite = missionSprite;
        m_imageMissionIcon.SetNativeSize();

        ElneFen.Logic.RewardData reward = m_achievementData.AchievementData.reward;

        m_imageRewardImage.sprite = SpriteManager.Instance.GetRewardSprite((BPProtocol.RewardType)reward.RewardType, reward.RewardId);

        m_textRewardValue.text = string.Format("x{0}", reward.RewardAmount);

        m_textCurrentMissionProgress.text = m_achievementData.CurrentProgress.ToString();
        m_textMaxMissionProgress.text = m_achievementData.MaxProgress.ToString();

        UpdateGauge(m_achievementData.CurrentProgress, m_achievementData.MaxProgress);
        UpdateButton(m_achievementData.CurrentProgress, m_achievementData.MaxProgress, m_achievementData.IsAlreadyCleared);
        CheckNextAchievement();
    }

    /// <summary>
    /// Hides a cleared achievement whose ID is a key in NextAchievementDict, and stops there.
    /// Otherwise the row is shown, unless it has a prerequisite that the manager knows about and
    /// that is not cleared. For example, an uncleared item whose prerequisite exists but is
    /// uncleared ends up hidden.
    /// </summary>
    private void CheckNextAchievement()
    {
        if (LogicDataManager.Instance.AchievementDataStorage.NextAchievementDict.ContainsKey(m_achievementData.AchievementData.ID))
        {
            if (m_achievementData.IsAlreadyCleared == true)
            {
                gameObject.SetActive(false);
                return;
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            gameObject.SetActive(true);
        }

        // A prerequisite ID of 0 means the row keeps the visibility set above.
        if (m_achievementData.AchievementData.prerequisiteID != 0)
        {
            if (AchievementManager.Instance.AchievementItemDataDict.ContainsKey(m_achievementData.AchievementData.prerequisiteID))
            {
                if (AchievementManager.Instance.AchievementItemDataDict[m_achievementData.AchievementData.prerequisiteID].IsAlreadyCleared == true)
                {
                    gameObject.SetActive(true);
                }
                else
                    gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                return;
            }
        }
    }

    /// <summary>
    /// A cleared achievement shows only the completed marker. Otherwise the claim button is shown
    /// and is clickable only when progress has reached the goal.
    /// </summary>
    private void UpdateButton(int currentMissionProgress, int maxMissionProgress, bool isAlreadyCompleted)
    {
        if (isAlreadyCompleted == true)
        {
            m_completeButton.gameObject.SetActive(true);
            m_buttonGetReward.gameObject.SetActive(false);
        }
        else
        {
            m_completeButton.gameObject.SetActive(false);
            m_buttonGetReward.gameObject.SetActive(true);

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

    /// <summary>
    /// Zero progress hides the bar. Otherwise the width is cur/max × 310, clamped to 25..310. For
    /// example, 3/10 gives 93, 1/100 gives 3.1 which becomes 25, and 15/10 gives 465 which becomes
    /// 310. A max of 0 with nonzero progress gives infinity, which clamps to 310.
    /// </summary>
    private void UpdateGauge(int cur, int max)
    {
        if (cur == 0)
        {
            m_fillBar.gameObject.SetActive(false);
        }
        else
        {
            m_fillBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Clamp((float)cur / max * fillBarWidthMax, fillBarWidthMin, fillBarWidthMax));
            m_fillBar.gameObject.SetActive(true);
        }
    }

    private void SetRewardButton(bool isInteractable)
    {
        m_buttonGetReward.interactable = isInteractable;

        // The reward amount text uses one color while the claim is locked and another once it can
        // be claimed.
        if (isInteractable == false)
        {
            m_textRewardValue.color = new Color(0.7254902f, 0.5294118f, 0.21176471f);
        }
        else
        {
            m_textRewardValue.color = new Color(0.27450982f, 0.47058824f, 0f);
        }
    }

    /// <summary>
    /// Only plays a sound and sends the claim request; this method changes no local state.
    /// </summary>
    public void TryGetReward()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);

        BPNetworkManager.Instance.TryGetAchievementReward(m_achievementData.AchievementData.ID);
    }
}
