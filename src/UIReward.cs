using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BPProtocol;
using ElneFen.Logic;
using PelbeLor.Library;

/// <summary>
/// Panel beside the stage popup for a bonus stage, as UIRank is for a normal stage: the bonus
/// stage's three rewards, one per star rate, from the bonus stage table.
/// </summary>
public class UIReward : UIBase
{
	private const int m_kRewardCount = 3;

	private Image[] m_rewardImages;
	private TextMeshProUGUI[] m_textRewardValues;

	public override void Initialize()
	{
		m_rewardImages = new Image[m_kRewardCount];
		m_textRewardValues = new TextMeshProUGUI[m_kRewardCount];

		for (int i = 0; i < m_kRewardCount; i++)
		{
			Transform rewardTrans = transform.Find("PanelBack/Reward" + i);
			m_rewardImages[i] = rewardTrans.Find("RewardImage").GetComponent<Image>();
			m_textRewardValues[i] = rewardTrans.Find("Value").GetComponent<TextMeshProUGUI>();
		}
	}

	public override void Dispose()
	{
	}

	public override UIType GetUIType()
	{
		return UIType.kReward;
	}

	public override void Open()
	{
		gameObject.SetActive(true);
	}

	public override void Close()
	{
		gameObject.SetActive(false);
		SendClosedEvent();
	}

	/// <summary>
	/// Shows the rewards of bonus stage stageNum; row i is the reward for i + 1 stars.
	/// </summary>
	public void setRewardInfo(int stageNum)
	{
		BonusStageData bonusStageData = TMonoSingleton<LogicDataManager>.Instance.BonusStageDataStorage.BonusStageDataDict[stageNum];

		for (int i = 0; i < m_kRewardCount; i++)
		{
			RewardData rewardData = bonusStageData.rewardDatas[i + 1];
			m_rewardImages[i].sprite = TMonoSingleton<SpriteManager>.Instance.GetRewardSprite((RewardType)rewardData.RewardType, rewardData.RewardId);
			m_textRewardValues[i].text = string.Format("x{0}", rewardData.RewardAmount);
		}
	}
}
