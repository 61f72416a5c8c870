/*
 * Runs the shop popup, whose package, gem and coin tabs each own a scroll view, with one visible
 * at a time. The tab toggles call the On…TabToggled handlers, and OpenOrderToggle lets another
 * screen open the shop on the tab for a given currency. Both paths route to ChangeCurrentTab,
 * which shows the chosen view scrolled to the top and hides the other two. AddNewGemStock and
 * AddNewGoldStock build entries from the gem and coin prefabs under their tab's content. Open and
 * Close switch the shared currency bar into the shop's mode and back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PelbeLor.Library;
using TMPro;
using ElneFen.Logic;

public class UIShopPopup : UIPopupBase {
	public UIShopGemStock m_coinStockPrefab;
	public UIShopGemStock m_gemStockPrefab;
	public UIShopPackageStock m_packageStockPrefab;

	/// <summary>
	/// The shop's tabs; one scroll view each.
	/// </summary>
	private enum CurrentTab
	{
		Package,
		Gem,
		Coin,
	}

	/// <summary>
	/// Holds the last tab chosen through ChangeCurrentTab.
	/// </summary>
	private CurrentTab m_currentTab;

	[SerializeField]
	public Transform m_packageScrollView;

	[SerializeField]
	public Transform m_packageScrollViewContents;

	[SerializeField]
	public Transform m_gemScrollView;

	[SerializeField]
	public Transform m_gemScrollViewContents;

	[SerializeField]
	public Transform m_coinScrollView;

	[SerializeField]
	public Transform m_coinScrollViewContents;

	[SerializeField]
	private UnityEngine.UI.Toggle m_togglePackage;
	[SerializeField]
	private UnityEngine.UI.Toggle m_toggleGem;
	[SerializeField]
	private UnityEngine.UI.Toggle m_toggleCoin;
	// Use this for initialization
	public override void Initialize ()
	{

	}

	public override UIType GetUIType()
	{
		return UIType.kShopPopup;
	}

	public override void Dispose()
	{

	}

	public override bool OnBackPressed()
	{
		return base.OnBackPressed();
	}

	public override void Open()
	{
		base.Open();

		UICurrency _UICurrency = ( UICurrency )TMonoSingleton<UIManager>.Instance.GetUI( UIType.kCurrency );
		// Passes false where the buy popup passes true. Close restores the bar with
		// ReturnPreSetting rather than ReturnBaseSetting.
		_UICurrency.SetPanelInfo( false );
		_UICurrency.SetLastSibliing( this.transform );
	}

	public override void Close()
	{
		base.Close();

		UICurrency _UICurrency = ( UICurrency )TMonoSingleton<UIManager>.Instance.GetUI( UIType.kCurrency );
		_UICurrency.ReturnPreSetting();

		// The object is deactivated directly, and ClosePopUp is given no animator.
		this.gameObject.SetActive( false );
		ClosePopUp(null);
	}

	public void AddNewGemStock( BPProtocol.RewardType type, int value, BPProtocol.RewardType type2, int value2 )
	{
		// Initialize runs before the setters. SetParent with worldPositionStays false keeps the
		// prefab's local layout inside the scroll content.
		UIShopGemStock instanceShopGemStock = Instantiate( m_gemStockPrefab ).GetComponent<UIShopGemStock>();
		instanceShopGemStock.transform.SetParent( m_gemScrollViewContents, false );
		instanceShopGemStock.Initialize();
		instanceShopGemStock.SetItemContainer( type, value );
		instanceShopGemStock.SetBonusContainer( type2, value2 );
		// Passing kNone for the bonus time hides the timed bonus on entries made here.
		instanceShopGemStock.SetBonusTimeContainer( BPProtocol.RewardType.kNone, 0 );

	}

	public void AddNewGoldStock( BPProtocol.RewardType type, int value, BPProtocol.RewardType type2, int value2 )
	{
		// Coin entries use the coin prefab and the coin tab's content, but the same UIShopGemStock
		// component and setup steps as gem entries.
		UIShopGemStock instanceShopGemStock = Instantiate( m_coinStockPrefab ).GetComponent<UIShopGemStock>();
		instanceShopGemStock.transform.SetParent( m_coinScrollViewContents, false );
		instanceShopGemStock.Initialize();
		instanceShopGemStock.SetItemContainer( type, value );
		instanceShopGemStock.SetBonusContainer( type2, value2 );
		instanceShopGemStock.SetBonusTimeContainer( BPProtocol.RewardType.kNone, 0 );

	}

	

	//Toggle 변경 이벤트
	public void OnPackageTabToggled( bool isOn )
	{
		// Reacts only to a toggle turning on, so a toggle turning off does not change the tab.
		if( isOn )
		{
			ChangeCurrentTab( CurrentTab.Package );
		}
	}

	public void OnGemTabToggled(bool isOn)
	{
		if (isOn)
		{
			ChangeCurrentTab(CurrentTab.Gem);
		}
	}

	public void OnCoinTabToggled( bool isOn )
	{
		if( isOn )
		{
			ChangeCurrentTab( CurrentTab.Coin );
		}
	}

	public void OpenOrderToggle( BPProtocol.CurrencyType cType )
	{
		// Package is the default, so kNone and any currency not matched below open the package
		// tab. Only kNone also sets the package toggle.
		CurrentTab tab = CurrentTab.Package;

		if( cType == BPProtocol.CurrencyType.kNone )
		{
			m_togglePackage.isOn = true;
		}
		else if( cType == BPProtocol.CurrencyType.kCash )
		{
			m_toggleGem.isOn = true;
			tab = CurrentTab.Gem;
		}
		else if( cType == BPProtocol.CurrencyType.kGold )
		{
			m_toggleCoin.isOn = true;
			tab = CurrentTab.Coin;
		}

		// Called directly as well as through the toggle, so the views still switch when the toggle
		// was already on and its isOn setter raises no change event.
		ChangeCurrentTab( tab );
	}
	//탭 변경
	private void ChangeCurrentTab( CurrentTab newTab )
	{
		m_currentTab = newTab;

		if( m_currentTab == CurrentTab.Package )
		{
			m_packageScrollView.gameObject.SetActive( true );
			// Setting the position to 1 scrolls the view back to its top each time the tab is
			// shown.
			m_packageScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
			m_gemScrollView.gameObject.SetActive( false );
			m_coinScrollView.gameObject.SetActive( false );
		}
		else if( m_currentTab == CurrentTab.Gem )
		{
			m_packageScrollView.gameObject.SetActive( false );
			m_gemScrollView.gameObject.SetActive( true );
			m_gemScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
			m_coinScrollView.gameObject.SetActive( false );
		}
		else if (m_currentTab == CurrentTab.Coin)
		{
			m_packageScrollView.gameObject.SetActive(false);
			m_gemScrollView.gameObject.SetActive(false);
			m_coinScrollView.gameObject.SetActive(true);
			m_coinScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
		}
	}

}
