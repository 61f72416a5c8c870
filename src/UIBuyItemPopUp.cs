/*
 * Shows a purchase popup for one store reward and buys it with in-game currency. SetItemInfo looks
 * up a single-unit stock entry and, except for gold, a five-unit entry in the store stock table,
 * then fills the labels. The buy buttons call OnClickBuytem, which picks one of the two cached
 * entries and checks the local balance before asking the server to buy that stock key. Only on
 * success does it deduct the price locally, refresh the currency and in-game item displays, close,
 * and show a success message. When the balance is short, it opens the shop on the matching
 * currency tab instead.
 */
using ElneFen.Logic;
using BPProtocol;
using System.Linq;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBuyItemPopUp : UIPopupBase {

	/// <summary>
	/// Taken in Initialize and passed to both the open and close popup animations; it is null if
	/// the object has no Animator.
	/// </summary>
	private Animator m_animator;

	[SerializeField]
	private TextMeshProUGUI m_textAItemName;
	[SerializeField]
	private Image m_imageItem;
	[SerializeField]
	private TextMeshProUGUI m_textDescription;

	// :: Buttons
	[SerializeField]
	private TextMeshProUGUI m_textSingleStockCount;
	[SerializeField]
	private Image m_singleStockCurrency;
	[SerializeField]
	private TextMeshProUGUI m_textSingleStockPrice;

	[SerializeField]
	private TextMeshProUGUI m_textMultipleStockCount;
	[SerializeField]
	private Image m_multipleStockCurrency;
	[SerializeField]
	private TextMeshProUGUI m_textMultipleStockPrice;
	[SerializeField]
	private TextMeshProUGUI m_textMultipleStockPriceBeforeSale;


	/// <summary>
	/// Both entries are cached by SetItemInfo and read by OnClickBuytem. For gold, the multiple
	/// entry keeps its previous value, because SetItemInfo returns before assigning it.
	/// </summary>
	private StoreStockData m_currentStockData;
	private StoreStockData m_currentMultipleStockData;

	private UIType m_closedOpenUI;

	public override void Initialize ()
	{
		m_animator = GetComponent<Animator>();
	}

	public override void Dispose()
	{

	}

	public override UIType GetUIType()
	{
		return UIType.kBuyItemPopUp;
	}

	public override void Open()
	{
		base.Open();

		// Switches the shared currency bar into this popup's panel mode and hands it this popup's
		// transform for sibling ordering. Close undoes the mode with ReturnBaseSetting.
		UICurrency _UICurrency = ( UICurrency )TMonoSingleton<UIManager>.Instance.GetUI( UIType.kCurrency );
		_UICurrency.SetPanelInfo( true );
		_UICurrency.SetLastSibliing( this.transform );
		

		OpenAnimationPopup( m_animator, m_kPlayPopupHashID );
	}

	public override void Close()
	{
		UICurrency _UICurrency = ( UICurrency )TMonoSingleton<UIManager>.Instance.GetUI( UIType.kCurrency );
		_UICurrency.ReturnBaseSetting();

		ClosePopUp( m_animator );
	}

	public void SetItemInfo( RewardType rType, int rewardId, UIType uType = UIType.kNone )
	{
		// Picks the first stock entry for this reward whose amount is the single pack size: 99 for
		// gold, 1 for anything else. With no match, FirstOrDefault gives a default pair whose
		// Value is null, and reading its name below then throws.
		m_currentStockData = LogicDataManager.Instance.StoreStockDataStorage.StoreStockDataDict.FirstOrDefault
		( x => x.Value.reward.RewardType == ( int )rType && x.Value.reward.RewardId == rewardId && x.Value.amount == ( rType == RewardType.kGold ? 99 : 1 ) ).Value;

		m_closedOpenUI = uType;

		m_textAItemName.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( m_currentStockData.name );
		m_textDescription.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( m_currentStockData.description );

		CurrencyType _currencyType = ( CurrencyType )m_currentStockData.priceType;
		// Both buttons show the single entry's currency icon; the multiple entry's own price type
		// is not consulted.
		Sprite _currency = SpriteManager.Instance.GetCurrency( _currencyType );
		m_singleStockCurrency.sprite = _currency;
		m_multipleStockCurrency.sprite = _currency;

		int priceValue = m_currentStockData.priceValue;

		m_textSingleStockPrice.text = priceValue.ToString();
		m_textSingleStockCount.text = string.Format( TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "main.ui.buyitem.stockcountformat" ), m_currentStockData.amount );

		// Gold stops after the single entry's labels, leaving the multiple entry unset.
		if( rType == RewardType.kGold )
			return;

		m_currentMultipleStockData = LogicDataManager.Instance.StoreStockDataStorage.StoreStockDataDict.FirstOrDefault
		( x => x.Value.reward.RewardType == ( int )rType && x.Value.reward.RewardId == rewardId && x.Value.amount == 5 ).Value;

		m_textMultipleStockPrice.text = m_currentMultipleStockData.priceValue.ToString();
		// The crossed-out price is five single purchases: a single price of 20 shows 100 beside
		// the five-pack's own price.
		m_textMultipleStockPriceBeforeSale.text = ( priceValue * 5 ).ToString();

		m_textMultipleStockCount.text = string.Format( TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "main.ui.buyitem.stockcountformat" ), m_currentMultipleStockData.amount );

		if( rType == RewardType.kItem )
		{
			// Item일 경우에만
			m_imageItem.sprite = TMonoSingleton<SpriteManager>.Instance.GetItemSprite( ( IngameItemType )m_currentStockData.reward.RewardId );
		}
	}

	//value 값이 1이면 1개 구매 2이면 5개 구매
	public void OnClickBuytem( int value = 1 )
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX( SoundType.UIButtonTouched );

		// A value of 1 selects the single entry; any other value selects the multiple entry.
		StoreStockData stockData = value == 1 ? m_currentStockData : m_currentMultipleStockData;

		int value2 = stockData.priceValue;
		CurrencyType cType = ( CurrencyType )stockData.priceType;
		// The server request takes the dictionary key, so the table is searched for the entry
		// equal to the cached one. If none matches, the key falls back to 0.
		int stockKey = LogicDataManager.Instance.StoreStockDataStorage.StoreStockDataDict.FirstOrDefault( x => stockData == x.Value ).Key;

		// The balance is checked locally before any request is sent; the local deduction happens
		// only in the success callback.
		if( ClientDataManager.Instance.GetCurrency( cType ) >= value2 )
		{  
			TMonoSingleton<BPNetworkManager>.Instance.TryStoreStockBuy( stockKey, 
				() =>
				{
					ClientDataManager.Instance.DecreaseCurrency( cType, value2 );

					if( stockData.reward.RewardType == ( int )RewardType.kItem )
					{
						if( TMonoSingleton<SceneManager>.Instance.CurrentScene == SceneType.kGame )
						{
							UIGame _UI = ( UIGame )TMonoSingleton<UIManager>.Instance.GetUI( UIType.kGame );
							if( _UI != null )
								_UI.UpdateSetItemInfo();
						}
					}

					if( TMonoSingleton<SceneManager>.Instance.CurrentScene == SceneType.kMain )
					{
						UICurrency _UI = ( UICurrency )TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency);
						if (_UI != null)
							_UI.UpdateCurrency(true);
					}

					((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).UpdateCurrency( true );
					Close();

					UIMessagePopUp messagePopup = ( UIMessagePopUp )TMonoSingleton<UIManager>.Instance.Open( UIType.kMessagePopUp );
					if( messagePopup != null )
					{
						messagePopup.SetMassegePopUp( BPMessageType.kOk, 
	                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uimessage.purchase.title1"),
	                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uimessage.purchase.success"),
	                        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok") );
					}
				},
				(resultMessage, errorType) =>
				{
					// A server failure leaves the balance untouched and this popup open, with the
					// error shown on top.
					TMonoSingleton<UIManager>.Instance.OpenErrorMessage(resultMessage, errorType);
				});
		}
		else
		{
			// 재화 모자라
			UIShopPopup _shop = ( UIShopPopup )TMonoSingleton<UIManager>.Instance.Open( UIType.kShopPopup );
			// Opens the shop on the tab for the currency that ran short.
			_shop.OpenOrderToggle( cType );
		}
	}
}
