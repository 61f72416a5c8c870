/*
 * Shows one roulette slot and keeps its reward type, id and amount so UIDailyReward can find the
 * slot that matches a server result.
 */
using BPProtocol;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyRewardItem : MonoBehaviour
{
    private RewardType m_rewardType;
    private int m_typeID;
    private int m_amount;

    [SerializeField]
    private Image m_image = default;

    [SerializeField]
    private TextMeshProUGUI m_text = default;

    public bool IsEqual(RewardType type, int typeID, int amount)
    {
        if (m_rewardType == type && m_typeID == typeID && m_amount == amount)
        {
            return true;
        }

        return false;
    }

    public void SetInformation(RewardInfo rewardInfo)
    {
        m_rewardType = rewardInfo.RewardType;
        m_typeID = rewardInfo.TypeID;
        m_amount = rewardInfo.Amount;

        m_image.sprite = TMonoSingleton<SpriteManager>.Instance.GetRouletteRewardSprite(rewardInfo.RewardType, rewardInfo.TypeID);
		// The amount label is hidden for 1 or less; gold and cash show the bare number and other
		// rewards an x prefix, so 3 items read x3.
		if (rewardInfo.Amount <= 1)
		{
			m_text.gameObject.SetActive(false);
		}
		else
		{
			m_text.gameObject.SetActive(true);
		}

        if (rewardInfo.RewardType == RewardType.kGold || rewardInfo.RewardType == RewardType.kCash)
        {
            m_text.text = string.Format($"{rewardInfo.Amount}");
        }
        else
        {
            m_text.text = string.Format($"x{rewardInfo.Amount}");
        }
    }
}
