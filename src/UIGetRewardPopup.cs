/*
 * Shows a popup listing the rewards just granted. Initialize caches the animator, creates the row
 * list and sets the localized title and OK text, and it must run before SetGetRewardInfo adds
 * rows. SetGetRewardInfo creates one UIGetRewardItem row per RewardInfo under the layout transform
 * and keeps each one. Close destroys those rows, closes the popup and then opens the normal stage
 * popup.
 */
using UnityEngine;
using PelbeLor.Library;
using System.Collections.Generic;
using BPProtocol;
using UnityEngine.UI;
using TMPro;

public class UIGetRewardPopup : UIPopupBase
{
	private Animator m_animator;
	[SerializeField]
	private TextMeshProUGUI m_textTitle;
	[SerializeField]
	private TextMeshProUGUI m_textOkbutton;

	private Transform m_itemLayoutTran;

	private List<GameObject> m_rewardItems;


	public override void Initialize ()
	{
		this.m_animator = GetComponent<Animator>();

		this.m_rewardItems = new List<GameObject> ();
		this.m_itemLayoutTran = transform.FindChild ( string.Empty );
		this.m_textTitle.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("uigetreward.title");
		this.m_textOkbutton.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("common.ui.ok");
	}
	
	public override void Dispose()
	{
	
	}

	public override UIType GetUIType()
	{
		return UIType.kGetRewardPopup;
	}

	public void SetGetRewardInfo ( List<RewardInfo> rInfos )
	{
		for ( int i = 0; i < rInfos.Count; i ++ )
		{
			GameObject unit = Instantiate ( TMonoSingleton< ResourceManager >.Instance.Load<GameObject> ("Prefabs/UI/UIGetRewardItem") );
			// Passing false keeps the prefab's local position, rotation and scale relative to the
			// layout parent instead of its world placement.
			unit.transform.SetParent( m_itemLayoutTran , false );
			
			UIGetRewardItem item = unit.GetComponent<UIGetRewardItem> ();
			item.Initialize ( rInfos[i] );
			
			// Rows are kept so that Close can destroy them; calling this again without closing
			// adds rows after the existing ones.
			this.m_rewardItems.Add ( unit );
		}
	}

	public override void Open()
	{
		base.Open ();
		
		OpenAnimationPopup ( m_animator , m_kPlayPopupHashID );
	}

	public override void Close()
	{
		for ( int i = 0; i < m_rewardItems.Count; i ++ ) {
			Destroy ( m_rewardItems[i] );
		}

		// Emptying the list after destroying the rows lets the next SetGetRewardInfo start with no
		// stale references.
		this.m_rewardItems.Clear ();
		ClosePopUp ( m_animator );

		TMonoSingleton<StageMapManager>.Instance.OpenStagePopup ( 0 , PlayType.StageTypeNormal );
	}
}
