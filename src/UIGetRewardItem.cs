using UnityEngine;
using PelbeLor.Library;
using BPProtocol;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds the icon and count widgets for one reward row; Initialize is called once per reward by the
/// popup.
/// </summary>
public class UIGetRewardItem : MonoBehaviour 
{
	[SerializeField]
	private Image m_rewardImage;
	[SerializeField]
	private TextMeshProUGUI m_rewardCount;

	public void Initialize ( RewardInfo rInfo )
	{
		
	}
}
