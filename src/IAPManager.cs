/*
 * Acts as the Unity IAP store listener and runs a server-checked purchase. The game server issues
 * a developer payload, the store buys the product with that payload, and the receipt is sent back
 * to the server for validation and a reward. m_currentCallback is the single slot that links
 * Purchase to the asynchronous ProcessPurchase or OnPurchaseFailed, so only one purchase can be
 * pending at a time. SetProducts must run before Reinitialize or IAPReadyRequest, because both
 * read the stored product list. Each validation request is stored per user in PlayerPrefs before
 * it is sent and is removed only after the server accepts it.
 */
using System;
using System.Collections.Generic;
using BPClient.Logic;
using ElneFen.Logic;
using BPProtocol;
using BPProtocol.Utility;
using Facebook.Unity;
using Fabric.Answers;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : TMonoSingleton<IAPManager>, IStoreListener
{
	public struct PurchasingData
	{
		public string productId;

		public ProductType type;
	}

	/// <summary>
	/// The user UID is appended to this prefix, so each user keeps at most one stored validation
	/// request.
	/// </summary>
	private const string purchaseValidationRequestKeyString = "PurchaseValidationRequestKeyString";

	private ConfigurationBuilder m_builder;

	private List<PurchasingData> m_purchasingDataList;

	/// <summary>
	/// Set only by Reinitialize; OnInitialized invokes it once and then clears it.
	/// </summary>
	private Action m_initlaizedEvent;

	private IStoreController m_storeController;

	private IExtensionProvider m_extensionProvider;

	/// <summary>
	/// Purchase overwrites it, and the first store event that arrives invokes it and sets it to
	/// null.
	/// </summary>
	private Action<bool, PurchaseEventArgs, string> m_currentCallback;

	public override void Initialize()
	{
	}

	public void SetProducts(List<PurchasingData> purchasingDataList)
	{
		m_purchasingDataList = purchasingDataList;
		unityPurchasingInitialize();
	}

	private void unityPurchasingInitialize()
	{
		// A new builder is made only while no controller exists; otherwise the products are added
		// again to the existing builder.
		if (m_storeController == null)
		{
			m_builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		}
		for (int i = 0; i < m_purchasingDataList.Count; i++)
		{
			m_builder.AddProduct(m_purchasingDataList[i].productId, m_purchasingDataList[i].type);
		}
		UnityPurchasing.Initialize(this, m_builder);
	}

	public void Reinitialize(Action taskDone)
	{
		m_initlaizedEvent = taskDone;
		if (m_storeController == null)
		{
			m_builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		}
		for (int i = 0; i < m_purchasingDataList.Count; i++)
		{
			// Here every product is registered as Consumable, whatever type SetProducts supplied.
			m_builder.AddProduct(m_purchasingDataList[i].productId, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, m_builder);
	}

	public override void Destroy()
	{
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_storeController = controller;
		m_extensionProvider = extensions;
		if (m_initlaizedEvent != null)
		{
			m_initlaizedEvent();
			m_initlaizedEvent = null;
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
	}

	/// <summary>
	/// Returning Complete tells Unity IAP the transaction is finished, so it is not delivered
	/// again; the receipt is kept for the server by SaveValidationRequestMessage.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEventArgs)
	{
		if (m_currentCallback != null)
		{
			m_currentCallback(true, purchaseEventArgs, string.Empty);
			m_currentCallback = null;
		}
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason purchaseFailureReason)
	{
		if (m_currentCallback != null)
		{
			m_currentCallback(false, null, purchaseFailureReason.ToString());
			m_currentCallback = null;
		}
	}

	public bool IsInitialized()
	{
		// Both fields are set together and only in OnInitialized, and nothing clears them, so once
		// this returns true it stays true.
		return m_storeController != null && m_extensionProvider != null;
	}

	public ProductMetadata GetMetaData(string id)
	{
		if (IsInitialized())
		{
			if (m_storeController.products.WithID(id) != null)
			{
				return m_storeController.products.WithID(id).metadata;
			}
			return null;
		}
		return null;
	}

	public void Purchase(string id, string payload, Action<bool, PurchaseEventArgs, string> callback)
	{
		m_currentCallback = callback;
		if (!IsInitialized())
		{
			// Failures found here reach the callback synchronously, before Purchase returns; only
			// a purchase that actually starts reports later through the store events.
			m_currentCallback(false, null, "Is not Initialized.");
		}
		else
		{
			Product product = m_storeController.products.WithID(id);
			if (product != null)
			{
				if (product.availableToPurchase)
				{
					m_storeController.InitiatePurchase(product, payload);
				}
				else
				{
					m_currentCallback(false, null, "Is not available to purchase.");
				}
			}
			else
			{
				m_currentCallback(false, null, "ProductID is invalid.");
			}
		}
	}

	public void SavePriceString(string id, string priceString)
	{
		PlayerPrefs.SetString(string.Format("pricestring_{0}", id), priceString);
	}

	/// <summary>
	/// A price saved by SavePriceString wins; otherwise the price column for the current UI
	/// language is used, with price_en for any language not listed. Example: Korean with no saved
	/// price returns price_kr.
	/// </summary>
	public string LoadPriceString(string id, IAPData iapData)
	{
		string key = string.Format("pricestring_{0}", id);
		if (PlayerPrefs.HasKey(key))
		{
			return PlayerPrefs.GetString(key);
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kKorean)
		{
			return iapData.price_kr;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kJapanese)
		{
			return iapData.price_jp;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kChineseSC)
		{
			return iapData.price_cn;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kChineseTC)
		{
			return iapData.price_tw;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kGerman)
		{
			return iapData.price_de;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kBrazilPortuguese)
		{
			return iapData.price_br;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kFrench)
		{
			return iapData.price_fr;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kSpanish)
		{
			return iapData.price_es;
		}
		if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kRussian)
		{
			return iapData.price_ru;
		}
		return iapData.price_en;
	}

	/// <summary>
	/// First makes sure the store is initialized, reinitializing if needed, then shows the loading
	/// indicator and asks the server for a payload. It buys the platform's product id with that
	/// payload and then validates the receipt. taskDone receives an empty string and the reward on
	/// success, or error text and null on failure; each of these paths hides the indicator after
	/// calling taskDone.
	/// </summary>
	public void IAPReadyRequest(int iapDataId, IAPPlatformType platformType, Action<string, RewardResultInfo> taskDone)
	{
		checkAndPurchaseRequest(delegate
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(isActive: true);
			// The dictionary indexer throws for an unknown iapDataId, and that happens inside the
			// deferred task.
			IAPData data = TMonoSingleton<LogicDataManager>.Instance.IAPDataStorage.IAPDataDict[iapDataId];
			IAPReadyRequest iapReadyRequest = new IAPReadyRequest();
			iapReadyRequest.IapID = iapDataId;
			iapReadyRequest.PlatformType = platformType;
			iapReadyRequest.Region = ApplicationMain.CountryCode;
			TMonoSingleton<NetworkManager>.Instance.RequestMessage<IAPReadyRequest, IAPReadyResult>(iapReadyRequest, delegate(IAPReadyResult readyResult)
			{
				// Every platform other than kAppGoogle uses the Apple product id.
				string id = (platformType != IAPPlatformType.kAppGoogle) ? data.apple : data.google;
				Purchase(id, readyResult.DeveloperPayload, delegate(bool success, PurchaseEventArgs purchaseResult, string purchaseError)
				{
					if (success)
					{
						IAPValidationRequest iAPValidationRequest = new IAPValidationRequest();
						iAPValidationRequest.DeveloperPayload = readyResult.DeveloperPayload;
						iAPValidationRequest.IapID = iapDataId;
						iAPValidationRequest.Receipt = purchaseResult.purchasedProduct.receipt;
						iAPValidationRequest.PlatformType = platformType;
						iAPValidationRequest.Region = ApplicationMain.CountryCode;
						// Saved before the network call so the receipt survives a failed request
						// or a crash; only the success handler of RequestIAPValidation clears it.
						SaveValidationRequestMessage(ClientDataManager.Instance.UserUID, iAPValidationRequest);
						RequestIAPValidation(iAPValidationRequest, delegate(string validationError, RewardResultInfo rewardResult)
						{
							taskDone(validationError, rewardResult);
							TMonoSingleton<UIManager>.Instance.OnLoadingActive(isActive: false);
						});
					}
					else
					{
						taskDone(purchaseError, null);
						TMonoSingleton<UIManager>.Instance.OnLoadingActive(isActive: false);
					}
				});
			}, delegate(RequestErrorType readyError)
			{
				taskDone(readyError.ToString(), null);
				TMonoSingleton<UIManager>.Instance.OnLoadingActive(isActive: false);
			});
		});
	}

	/// <summary>
	/// Runs task at once when the store is ready; otherwise Reinitialize defers it until
	/// OnInitialized.
	/// </summary>
	private void checkAndPurchaseRequest(Action task)
	{
		if (!IsInitialized())
		{
			Reinitialize(task);
		}
		else if (task != null)
		{
			task();
		}
	}

	public void RequestIAPValidation(IAPValidationRequest iapValidationRequest, Action<string, RewardResultInfo> taskDone)
	{
		TMonoSingleton<NetworkManager>.Instance.RequestMessage<IAPValidationRequest, IAPValidationResult>(iapValidationRequest, delegate(IAPValidationResult validationResult)
		{
			// The stored request is cleared and the caller is notified before the analytics events
			// are sent.
			ClearValidationRequestMessage(ClientDataManager.Instance.UserUID);
			taskDone(string.Empty, validationResult.RewardResult);
			// The price for both analytics events comes from the store metadata of the Google
			// product id, whatever the purchase platform was.
			string text = TMonoSingleton<LogicDataManager>.Instance.IAPDataStorage.IAPDataDict[iapValidationRequest.IapID].google;
			ProductMetadata metaData = GetMetaData(text);
			Dictionary<string, object> parameters = new Dictionary<string, object>
			{
				{
					"productId",
					iapValidationRequest.IapID
				},
				{
					"platform",
					iapValidationRequest.PlatformType.ToString()
				}
			};
			// Facebook takes the price as a float, while Answers receives the original nullable
			// decimal.
			FB.LogPurchase((float)metaData.localizedPrice, metaData.isoCurrencyCode, parameters);
			decimal? itemPrice = metaData.localizedPrice;
			string isoCurrencyCode = metaData.isoCurrencyCode;
			bool? success = null;
			string id = text;
			Answers.LogPurchase(itemPrice, isoCurrencyCode, success, id, null, null, parameters);
		}, delegate(RequestErrorType validationError)
		{
			taskDone(validationError.ToString(), null);
		});
	}

	/// <summary>
	/// Reverses SaveValidationRequestMessage, turning base64url text into bytes and then into a
	/// protobuf message; returns null when nothing is stored for this uid.
	/// </summary>
	public IAPValidationRequest GetValidationRequestMessage(string uid)
	{
		string key = "PurchaseValidationRequestKeyString" + uid;
		if (PlayerPrefs.HasKey(key))
		{
			string value = PlayerPrefs.GetString(key);
			byte[] bytes = HttpBinaryEncodingUtility.FromBase64UrlString(value);
			return ProtobufUtility.Deserialize<IAPValidationRequest>(bytes);
		}
		return null;
	}

	public void SaveValidationRequestMessage(string uid, IAPValidationRequest requestMessage)
	{
		string key = "PurchaseValidationRequestKeyString" + uid;
		byte[] bytes = ProtobufUtility.Serialize(requestMessage);
		string value = HttpBinaryEncodingUtility.ToBase64UrlString(bytes);
		PlayerPrefs.SetString(key, value);
	}

	public void ClearValidationRequestMessage(string uid)
	{
		string key = "PurchaseValidationRequestKeyString" + uid;
		PlayerPrefs.DeleteKey(key);
	}
}
