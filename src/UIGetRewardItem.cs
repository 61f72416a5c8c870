using UnityEngine;
using PelbeLor.Library;
using BPProtocol;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One reward row of the reward popup: the reward's icon and amount; Initialize is called once
/// per reward by the popup.
/// </summary>
public class UIGetRewardItem : MonoBehaviour 
{
	[SerializeField]
	private Image m_rewardImage;
	[SerializeField]
	private TextMeshProUGUI m_rewardCount;

	public void Initialize ( RewardInfo rInfo )
	{
		m_rewardImage.sprite = TMonoSingleton<SpriteManager>.Instance.GetRewardSprite ( rInfo.RewardType , rInfo.TypeID );
		m_rewardCount.text = string.Format ( "x{0}" , rInfo.Amount );
	}
}
