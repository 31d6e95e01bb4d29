/*
 * Wraps Unity IAP. Awake registers the package IDs and one-shot offer IDs as consumables, and
 * OnInitialized stores the controller and extensions in static fields and notifies waiting
 * callers. Purchases start in BuyProduct. On success the store calls ProcessPurchase, which grants
 * the product through ShopManager and closes the loading spinner, while a coroutine posts the
 * receipt for validation. The answer from that validation decides only which analytics events are
 * sent. Because the controller is static, a later instance reuses it and skips initialization.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using ECM.Serialization;
using ECM.Serialization.JsonSerializer;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Security;

public class UnityInAppsIntegration : MonoBehaviour, IStoreListener
{
	public const string WelcomePackageInAppID = "com.miverel.kittyjourney.coinspack7";
	public const string FakeWelcomePackageInAppID = "com.miverel.kittyjourney.coinspack4";
	public const string ChristmasPackageInAppID = "com.miverel.kittyjourney.christmaspackage";
	public const string FakeChristmasPackageInAppID = "com.miverel.kittyjourney.fakepack1";
	public const string GagaPackageInAppID = "com.miverel.kittyjourney.gagapack";
	public const string MustachePackageInAppID = "com.miverel.kittyjourney.mustachepack";
	public const string KittenPackageInAppID = "com.miverel.kittyjourney.kittenpack";
	public const string FurryPackageInAppID = "com.miverel.kittyjourney.furrypack";
	public const string FatCatPackageInAppID = "com.miverel.kittyjourney.fatcatpack";

	/// <summary>
	/// Set by the latest Awake; other classes reach the store through it.
	/// </summary>
	public static UnityInAppsIntegration Instance;

	/// <summary>
	/// Static so the initialized store outlives this component; it stays null until OnInitialized
	/// runs.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	/// <summary>
	/// Raised by OnInitialized with the controller. This class never removes subscribers, so a
	/// one-time subscriber has to unsubscribe itself.
	/// </summary>
	public static System.Action<IStoreController> OnInAppsInitialized;

	[HideInInspector]
	public List <string> initializedProducts = new List<string>();

	void Awake()
	{
		Instance = this;

		if (m_StoreController == null)
		{
			Debug.Log("Start Init store controller");
			InitializePurchasing();
		}
	}

	/// <summary>
	/// Runs the callback at once if the store is ready; otherwise queues it on OnInAppsInitialized
	/// so it gets the controller later.
	/// </summary>
	public void InitPrice(Action<IStoreController> _Callback)
	{
		if (m_StoreController == null)
		{
			OnInAppsInitialized += _Callback;
		}
		else
		{
			_Callback(m_StoreController);
		}
	}

	/// <summary>
	/// init purchesing in store.
	/// </summary>
	public void InitializePurchasing()
	{
		// Returns early once both the controller and the extension provider are set, so repeated
		// calls do not restart the store.
		if (IsInitialized())
		{
			return;
		}

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		AddProductToBuilder(ref builder, WelcomePackageInAppID);
		AddProductToBuilder(ref builder, FakeWelcomePackageInAppID);

		AddProductToBuilder(ref builder, ChristmasPackageInAppID);
		AddProductToBuilder(ref builder, FakeChristmasPackageInAppID);


		// One-shot offer prices are registered alongside the fixed package IDs, still deduplicated
		// by AddProductToBuilder.
		foreach (var oneShotProductId in OneShotOfferManager.GetOneShotOfferPriceID())
		{
			AddProductToBuilder(ref builder, oneShotProductId);
		}

		// Asynchronous; the store answers through OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	private void AddProductToBuilder(ref ConfigurationBuilder builder, string productId)
	{
		if (!initializedProducts.Contains(productId))
		{
			// Each product is consumable and uses the same ID on both the Apple and Google stores.
			builder.AddProduct(productId, ProductType.Consumable, new IDs
			{
				{ productId, AppleAppStore.Name },
				{ productId, GooglePlay.Name }
			});

			initializedProducts.Add(productId);
		}
	}

	public void InitializeNewProducts(List<string> productIds)
	{
		HashSet <ProductDefinition> products = new HashSet<ProductDefinition>();

		foreach (var productId in productIds)
		{
			// The store-specific ID equals the product ID, and the final true marks the product
			// enabled.
			products.Add(new ProductDefinition(productId, productId, ProductType.Consumable, true));
		}


		StartCoroutine(WaitAndFetchContent(products));
	}

	IEnumerator WaitAndFetchContent(HashSet<ProductDefinition> _ItemsHashSet)
	{
		// Products can be requested before the store is ready, so the coroutine waits for the
		// controller first.
		yield return new WaitUntil(() => m_StoreController != null);

		m_StoreController.FetchAdditionalProducts(_ItemsHashSet, () =>
		{
			// Success only raises a flag for ShopManager to notice; failures are logged through
			// OnInitializeFailed.
			ShopManager.Instance.newProductsAdded = true;
		},
		OnInitializeFailed);
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public string RetrieveLocalizedPrice(string productId)
	{
		// Returns an empty string when the store is not ready or the ID is unknown, so callers
		// show a blank price instead of failing.
		if (m_StoreController != null && m_StoreController.products.WithID(productId) != null)
		{
			return m_StoreController.products.WithID(productId).metadata.localizedPriceString;
		}
		else
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// buy product.
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	public void BuyProduct(string productId)
	{
		try
		{
			if (IsInitialized())
			{
				var product = m_StoreController.products.WithID(productId);
				// Every failure path closes the LoadingCat spinner that the caller stacked before
				// buying, so the UI is not left blocked.
				if (product != null && product.availableToPurchase)
				{
					Debug.Log(string.Format("Purchasing product asychronously: {0}", product.definition.id));
					m_StoreController.InitiatePurchase(product);
					FacebookAnalyticsEvents.LogInitiatedCheckoutEvent(product.definition.id, product.metadata.isoCurrencyCode, (float)product.metadata.localizedPrice, true);
					// The initiated event is sent with a zero price; a price is sent only after
					// the purchase succeeds.
					Elastic.Instance.Base.OnPurchaseINAPP(product.definition.id, product.metadata.isoCurrencyCode, 0,
						AnalyticsBase.PurchaseStatus.initiated);
				}
				else
				{
					Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
					MenuManager.Instance.CloseMenu<LoadingCat>();
				}
			}
			else
			{
				Debug.Log("BuyProductID FAIL. Not initialized.");
				MenuManager.Instance.CloseMenu<LoadingCat>();
			}
		}
		catch (Exception e)
		{
			Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
			MenuManager.Instance.CloseMenu<LoadingCat>();
		}
	}


	/// <summary>
	/// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	/// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	/// </summary>
	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

        // Explicit restore is done only on Apple platforms; elsewhere the call just logs.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
			Debug.Log("RestorePurchases started ...");

			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((result) => {
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	/// <summary>
	/// called when Unity IAP is ready to make purchases.
	/// </summary>
	/// <param name="controller"></param>
	/// <param name="extensions"></param>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("Store initialized");
		// Stored before the event is raised, so callbacks that call back into this class see an
		// initialized store.
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		if (OnInAppsInitialized != null)
		{
			OnInAppsInitialized(controller);
		}
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
		// Validation runs in the background while the product is granted and Complete is returned
		// right away, so the validation result affects only the analytics.
		StartCoroutine(ValidateReceipt(args));

		// Unlock the appropriate content here.
		AppsFlyerManager.Instance.ValidateReceipt(args.purchasedProduct, new Dictionary<string, string>());
		ShopManager.Instance.OnPurchaseSucceeded(args.purchasedProduct.definition.id);
		MenuManager.Instance.CloseMenu<LoadingCat>();
		return PurchaseProcessingResult.Complete;
	}

	IEnumerator ValidateReceipt(PurchaseEventArgs args)
	{
		var encoding = new System.Text.UTF8Encoding();
		// The receipt is read as JSON whose Payload holds another JSON object with json and
		// signature fields; those two are posted as data and signature.
		var unityReceipt = MiniJson.JsonDecode(args.purchasedProduct.receipt) as Dictionary<string, object>;
		var payload = (string)unityReceipt["Payload"];

		Dictionary<string, object> res = new Dictionary<string, object>();

		var androidReceipt = MiniJson.JsonDecode(payload) as Dictionary<string, object>;
		res["data"] = (string)androidReceipt["json"];
		res["signature"] = (string)androidReceipt["signature"];

		var headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		//android receipt
		using (var www = new WWW(Environment.GetEnvironmentVariable("RECEIPT_CHECK_URL") ?? "http://127.0.0.1:3004", encoding.GetBytes(MiniJson.JsonEncode(res)), headers))
		{
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log(www.error + " : " + www.text);

				// Only a response body of exactly "not valid" reports an invalid purchase; other
				// request errors send no purchase event at all.
				if (www.text == "not valid")
				{
					SendPurchaseEventsToAnalyticPlatforms(args, false);
				}
			}
			else
			{
				Debug.Log(www.text);
				SendPurchaseEventsToAnalyticPlatforms(args);
			}
		}
	}

	private static void SendPurchaseEventsToAnalyticPlatforms(PurchaseEventArgs args, bool valid = true)
	{
		// The price comes from the ShopManager tile whose ProductId matches the purchased ID, not
		// from store metadata.
		Elastic.Instance.Base.OnPurchaseINAPP(args.purchasedProduct.definition.id,
		args.purchasedProduct.metadata.isoCurrencyCode,
		ShopManager.Instance.AllTileDatas.Find(T => T.ProductId == args.purchasedProduct.definition.id).Price,
		AnalyticsBase.PurchaseStatus.successful,
		valid);

		// Facebook gets only validated purchases from non-debug builds, and AppsFlyer gets them
		// only on iPhone.
		if (valid && Debug.isDebugBuild == false)
		{
			FacebookAnalyticsEvents.LogPurchasedEvent(
			args.purchasedProduct.definition.id,
			args.purchasedProduct.metadata.isoCurrencyCode,
			ShopManager.Instance.AllTileDatas.Find(T => T.ProductId == args.purchasedProduct.definition.id).Price);


			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				AppsFlyerManager.Instance.SendPurchaseEvent(args, GameData.GetLastUnlockedLevelClamped());
			}
		}
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

		MenuManager.Instance.CloseMenu<LoadingCat>();

		// A user cancel closes the spinner silently; any other reason shows the purchase-failed
		// dialog.
		if(failureReason != PurchaseFailureReason.UserCancelled)
		{
			MenuManager.Instance.StackMenu<BuyResult>().UpdateText(ScriptLocalization.PurchaseFail);
		}

		Elastic.Instance.Base.OnPurchaseINAPP(product.definition.id,
			product.metadata.isoCurrencyCode,
			0,
			AnalyticsBase.PurchaseStatus.failed);

		// Both analytics calls run for every failure reason, including user cancels.
		FacebookAnalyticsEvents.LogPurchaseCancelledEvent(
			product.definition.id,
			product.metadata.isoCurrencyCode,
			(float)product.metadata.localizedPrice);
	}

	/// <summary>
	/// return localized string price.
	/// </summary>
	/// <returns></returns>
	public string GetLocalizedPriceString(string _ProductID)
	{
		// Unlike RetrieveLocalizedPrice, this reads the controller directly, with no readiness or
		// ID check.
		return m_StoreController.products.WithID(_ProductID).metadata.localizedPriceString;

	}

	/// <summary>
	/// return localized number price to know which million packs are active.
	/// </summary>
	/// <returns></returns>
	public decimal GetLocalizedPrice(string _ProductID)
	{
		return m_StoreController.products.WithID(_ProductID).metadata.localizedPrice;
	}
}
