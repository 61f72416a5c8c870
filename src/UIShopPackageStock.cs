/*
 * Drives one shop package entry, sold either as a platform in-app purchase or for in-game currency
 * depending on whether IAPID is above zero. Start fills the price area for that mode. In-app
 * products show store-localized price text, while currency packages show the stock table's price
 * and currency icon, keyed by TEMPSTOCKID. BuyPackage follows the same split. In-app packages go
 * through IAPManager and grant the returned reward. Currency packages check the balance, ask for
 * confirmation, then request the stock purchase from the server, updating local currency only
 * after success. SetHighlight and SetPrice set the highlight belt and the before and after price
 * labels separately.
 */
using ElneFen.Logic;
using BPProtocol;
using DG.Tweening;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UIShopPackageStock : MonoBehaviour {
	/// <summary>
	/// Read by SetHighlight to choose the belt sprite.
	/// </summary>
	private ShopHighlight m_shopHighlight;

	[SerializeField]
	private TextMeshProUGUI m_packageName;

	[SerializeField]
	private Image m_shopHighlightImage;

	[SerializeField]
	private Image m_itemContainerImage;


	//Gem , Coin 구매 정보
	[SerializeField]
	private GameObject m_currencyTextLayout;

	[SerializeField]
	private Image m_currencyImage;

	[SerializeField]
	private TextMeshProUGUI m_priceBefore;

	[SerializeField]
	private TextMeshProUGUI m_priceAfter;


	//RealCash 구매정보
	[SerializeField]
	private GameObject m_realCashTextLayout;

	[SerializeField]
	private TextMeshProUGUI m_priceRealCash;


	//IAP ID (구글, 애플)
	public int IAPID;
	/// <summary>
	/// Stock table key for currency packages, used both for the price shown in Start and for the
	/// purchase in BuyPackage. It is ignored when IAPID is above zero.
	/// </summary>
	public int TEMPSTOCKID;

	// Use this for initialization
	void Start () {
		// Any IAPID above zero is treated as an in-app product; zero or a negative value falls to
		// the currency branch.
		if( IAPID > 0 )
		{
			// IAP상품일 경우
			m_realCashTextLayout.SetActive( true );
			m_currencyTextLayout.SetActive( false );

			// The dictionary indexer throws KeyNotFoundException if IAPID has no entry. Only the
			// Google product ID is read, matching the platform that BuyPackage requests.
			IAPData _IAPData = LogicDataManager.Instance.IAPDataStorage.IAPDataDict[ IAPID ];
			string productID = _IAPData.google;

			ProductMetadata _product = IAPManager.Instance.GetMetaData( productID );
			// With no store metadata, the last saved price string is shown. When a live localized
			// price is available, it is shown and also saved, so later loads without metadata can
			// use it.
			if( _product == null )
			{
				m_priceRealCash.text = IAPManager.Instance.LoadPriceString( productID, _IAPData );
			}
			else
			{
				m_priceRealCash.text = _product.localizedPriceString;
				IAPManager.Instance.SavePriceString( productID, _product.localizedPriceString );
			}
		}
		else
		{
			// 재화(Gold, Gem)상품일 경우
			m_realCashTextLayout.SetActive( false );
			m_currencyTextLayout.SetActive( true );

			StoreStockData _stockData = null;
			// If the key is missing the method returns, leaving the currency icon and price label
			// as the prefab set them.
			if( !LogicDataManager.Instance.StoreStockDataStorage.StoreStockDataDict.TryGetValue( TEMPSTOCKID, out _stockData ) )
				return;

			m_currencyImage.sprite = SpriteManager.Instance.GetCurrency( ( CurrencyType )_stockData.priceType );
			m_priceAfter.text = _stockData.priceValue.ToString();
		}
	}

	public void Initialize()
	{

	}

	public void SetHighlight()
	{
		Sprite shopHighlightBeltSprite = SpriteManager.Instance.GetShopHighlightBeltSprite( m_shopHighlight );
		m_shopHighlightImage.sprite = shopHighlightBeltSprite;

		// A null belt sprite hides the image rather than showing it empty.
		if( shopHighlightBeltSprite == null )
		{
			m_shopHighlightImage.gameObject.SetActive( false );
		}
		else
		{
			m_shopHighlightImage.gameObject.SetActive( true );
		}
	}

	public void SetPackageName()
	{
		
	}

	public void SetContent()
	{
		
	}

	public void SetCurrency()
	{
		
	}

	public void SetPrice( int priceBefore, int priceAfter )
	{
		// Zero means there is no original price. SetPrice(0, 300) hides the crossed-out label and
		// shows 300, while SetPrice(500, 300) shows both.
		if( priceBefore == 0 )
		{
			m_priceBefore.gameObject.SetActive( false );
		}
		else
		{
			m_priceBefore.gameObject.SetActive( true );
			m_priceBefore.text = priceBefore.ToString();
		}

		m_priceAfter.text = priceAfter.ToString();
	}

	public void BuyPackage()
	{
		if( IAPID > 0 )
		{
			// The platform sent with the request is fixed to Google regardless of the device.
			IAPPlatformType _type = IAPPlatformType.kAppGoogle;

			TMonoSingleton<IAPManager>.Instance.IAPReadyRequest( IAPID, _type, ( error, result ) =>
			{
				// A null or empty error means success: the returned result is granted locally and
				// a success popup is opened.
				if( string.IsNullOrEmpty( error ) )
				{
					ClientDataManager.Instance.GiveReward( result );


					UIMessagePopUp _ui = TMonoSingleton<UIManager>.Instance.Open( UIType.kMessagePopUp ) as UIMessagePopUp;
					_ui.SetMassegePopUp( BPMessageType.kOk, TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "uimessage.purchase.title1" ),
						TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "uimessage.purchase.success" ),
						TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "common.ui.ok" ) );

				}
				else
				{
					// Only these session and connection errors get a popup, whose confirm action
					// returns to the login scene with a fade. Any other error string shows nothing
					// here.
					if( error == RequestErrorType.TIMEOUT.ToString() || error == RequestErrorType.INVALID_REQUEST.ToString() ||
						error == RequestErrorType.EXPIRED_SESSION.ToString() || error == RequestErrorType.DISCONNECTED_SERVER.ToString() ||
						error == RequestErrorType.SESSION_KEY.ToString() || error == RequestErrorType.UNIQUECONNECT_WORNING.ToString() ||
						error == RequestErrorType.DUPLICATE_REQUEST.ToString() )
					{
						string tmpMessage = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "common.stage.bonus.notice" );
						string tmpMessageError = error;
						string tmpMessageYes = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "common.ui.ok" );

						UIMessagePopUp messagePopup = ( UIMessagePopUp )TMonoSingleton<UIManager>.Instance.Open( UIType.kMessagePopUp );
						messagePopup.SetMassegePopUp( BPMessageType.kOk, tmpMessage, tmpMessageError, tmpMessageYes, "Cancel", "No", true, () =>
						 {
							 TMonoSingleton<SceneManager>.Instance.ChangeScene( SceneType.kLogin, null, false, SceneTransitionAnimationType.kFadeInOut );

						 } );
					}

				}
			} );
		}
		else
		{
			StoreStockData stockData = null;
			// A missing stock key makes the button do nothing.
			if( !LogicDataManager.Instance.StoreStockDataStorage.StoreStockDataDict.TryGetValue( TEMPSTOCKID, out stockData ) )
				return;

			CurrencyType cType = ( CurrencyType )stockData.priceType;
			int priceValue = stockData.priceValue;

			// The balance is checked before asking. The confirm popup's OK action sends the
			// purchase request, and the price is deducted locally only after the server reports
			// success.
			if( ClientDataManager.Instance.GetCurrency( cType ) >= priceValue )
			{
				UIMessagePopUp messagePopup = ( UIMessagePopUp )TMonoSingleton<UIManager>.Instance.Open( UIType.kMessagePopUp );
				if( messagePopup != null )
				{
					messagePopup.SetMassegePopUp( BPMessageType.kOkAndCancel, TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "common.stage.bonus.notice" ),
						TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "ui.buyitem.confirm" ),
						TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "common.ui.ok" ),
						TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "character.ui.combine.cancel" ), "No", true, () =>
						{
							TMonoSingleton<BPNetworkManager>.Instance.TryStoreStockBuy( TEMPSTOCKID,
								() =>
								{
									ClientDataManager.Instance.DecreaseCurrency( cType, priceValue );

									// For item rewards bought during a game, the in-game item
									// display is refreshed.
									if( stockData.reward.RewardType == ( int )RewardType.kItem )
									{
										if( TMonoSingleton<SceneManager>.Instance.CurrentScene == SceneType.kGame )
										{
											UIGame _UI = ( UIGame )TMonoSingleton<UIManager>.Instance.GetUI( UIType.kGame );
											if( _UI != null )
												_UI.UpdateSetItemInfo();
										}
									}

									UICurrency _UICurrency = ( UICurrency )TMonoSingleton<UIManager>.Instance.GetUI( UIType.kCurrency );
									// The currency bar is refreshed only when it exists and is
									// active.
									if( _UICurrency != null && _UICurrency.gameObject.activeSelf )
										_UICurrency.UpdateCurrency( false );

									// The captured variable is reused for a fresh popup that
									// reports success.
									messagePopup = ( UIMessagePopUp )TMonoSingleton<UIManager>.Instance.Open( UIType.kMessagePopUp );
									if( messagePopup != null )
									{
										messagePopup.SetMassegePopUp( BPMessageType.kOk, TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "uimessage.purchase.title1" ),
											TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "uimessage.purchase.success" ),
											TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "common.ui.ok" ) );
									}
								},
								( resultMessage, errorType ) =>
								{
									TMonoSingleton<UIManager>.Instance.OpenErrorMessage( resultMessage, errorType );
								} );
						}, null, null, MessageXButtonType.kCancel );
				}
			}
			else
			{
				//재화가 모자람
				string messageText = string.Empty;
				// kCash reports a gem shortage; every other currency type reports a coin shortage.
				if( cType == CurrencyType.kCash )
				{
					messageText = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "error.message.lack.gem" );
				}
				else
				{
					messageText = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "error.message.lack.coin" );
				}


				UIMessagePopUp messagePopup = ( UIMessagePopUp )TMonoSingleton<UIManager>.Instance.Open( UIType.kMessagePopUp );
				if( messagePopup != null )
				{
					// The button texts here are literal strings, not looked up in the string
					// table.
					messagePopup.SetMassegePopUp( BPMessageType.kOk, TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString( "common.stage.bonus.notice" ),
						messageText, "Ok", "Cancel", "No" );
				}
			}
		}
	}
}
