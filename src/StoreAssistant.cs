/*
 * Sells consumable in-app products through Unity IAP and grants their rewards once a backend has
 * checked the receipt. InitializePurchasing registers every entry of iaps with the store;
 * OnInitialized then keeps the controller and reads localized prices and pack sizes back into
 * marketItemPrices and items. A purchase goes from PurchaseIAP to BuyProductID to the store.
 * ProcessPurchase checks the receipt locally, sends it to BackendService and leaves the
 * transaction pending. The backend's reply, broadcast as OnPurchaseValidated, reaches
 * OnPurchaseServerValidated, which confirms the transaction and grants or rejects it. OnOpenStore
 * opens the store page, retrying initialization behind a ConnectingPopup with a timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using MiniJSON;

public class StoreAssistant : MonoBehaviour, IStoreListener
{
	public enum EGoodType
	{
		GOLD,
		BOOST,
		MAX
	};

	public enum EStorePlatform
	{
		IOS,
		GOOGLE,
		AMAZON,
		FACEBOOK,
		UNKNOWN
	}

	[Serializable]
	public class ItemInfo
	{
		public string description;
		public string id;
		public string name;
		public int goodCount;
		public float usdPrice;
		public int packNumber;
		public EGoodType goodType;
	}

	[Serializable]
	public class IAP
	{
		public string id;
		public string sku;
	}

	/// <summary>
	/// Products registered with the store; each id is matched against the sku that the UI passes to
	/// PurchaseIAP.
	/// </summary>
	public List<IAP> iaps = new List<IAP>();
	/// <summary>
	/// Reward data per product; the goodCount of each entry can be overwritten from the store title
	/// in UpdatePricesQuantities.
	/// </summary>
	public List<ItemInfo> items = new List<ItemInfo>();
	/// <summary>
	/// Localized price strings keyed by the product id as registered, so with a non-empty
	/// BackendService.Env the keys carry the "tbdev_" prefix.
	/// </summary>
	public Dictionary<string, string> marketItemPrices = new Dictionary<string, string>();

	public static string OpenStore = "OpenStore";
	public static string CloseStorePopup = "CloseStorePopup";

	/// <summary>
	/// Static, so the controller outlives this component; Start skips initialization once any
	/// instance has set it.
	/// </summary>
	static IStoreController store_controller;
	static IExtensionProvider store_extension_provider;

	private ConfigurationBuilder builder;

	public static StoreAssistant Instance;
	public static string currencyCode;

	static EStorePlatform _storePlatform = EStorePlatform.UNKNOWN;

	/// <summary>
	/// Set while a UnityPurchasing.Initialize call is in flight so a second InitializePurchasing
	/// returns early; OnInitialized and OnInitializeFailed clear it.
	/// </summary>
	bool bPendingInit;

	[Obsolete()]
	string _lastPopup;

	/// <summary>
	/// Handle of the running ConnectingPopupTimeout; non-null means a retry is waiting, which
	/// OnInitialized uses to stop it and open the store.
	/// </summary>
	Coroutine _waitForConnecting;
	/// <summary>
	/// Keeps OnOpenStore from starting a second GetServiceInfo request before the first callback
	/// has run.
	/// </summary>
	bool _waitForGetServiceInfo;

	public static EStorePlatform StorePlatform
	{
		get
		{
			// Resolved lazily on first read and cached; because GetStorePlatform returns GOOGLE,
			// the UNKNOWN branch runs once.
			if (_storePlatform == EStorePlatform.UNKNOWN)
			{
				_storePlatform = GetStorePlatform(); //get automatically based on environment
			}
			return _storePlatform;
		}
	}

	/// <summary>
	/// Get an IAP item details by IAP id
	/// </summary>
	/// <param name="id">IAP id</param>
	/// <returns></returns>
	public ItemInfo GetItemByID(string id)
	{
		// Undoes the dev-environment prefix applied at registration, so "tbdev_gold_1" finds the
		// item with id "tb_gold_1"; the first occurrence of "tbdev" anywhere in the string is
		// affected.
		id = id.Replace("tbdev", "tb");
		return items.Find(x => x.id == id);
	}

	public IAP GetIAPByID(string id)
	{
		return iaps.Find(x => x.id == id);
	}

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		if (store_controller == null)
		{
			InitializePurchasing();
		}

	}

	protected void OnEnable()
	{
		SharedCore.Messenger.MarkAsPermanent(OpenStore);
		// Each listener added here is removed in OnDisable, so a disabled assistant stops reacting
		// to store messages.
		SharedCore.Messenger.AddListener(OpenStore, OnOpenStore);

		SharedCore.Messenger.MarkAsPermanent(CloseStorePopup);
		SharedCore.Messenger.AddListener(CloseStorePopup, OnClosePopup);

		SharedCore.Messenger.MarkAsPermanent(BackendService.OnPurchaseValidated);
		SharedCore.Messenger.AddListener<PurchaseEventArgs, bool>(BackendService.OnPurchaseValidated, OnPurchaseServerValidated);
	}

	protected void OnDisable()
	{
		SharedCore.Messenger.RemoveListener(OpenStore, OnOpenStore);
		SharedCore.Messenger.RemoveListener(CloseStorePopup, OnClosePopup);
		SharedCore.Messenger.RemoveListener<PurchaseEventArgs, bool>(BackendService.OnPurchaseValidated, OnPurchaseServerValidated);
	}

	public void InitializePurchasing()
	{
		//check
		if (IsInitialized() || bPendingInit)
		{
			return;
		}
		bPendingInit = true;

		// The builder is kept in a field because WriteAmazonSandboxJson reuses it; that method
		// works only after this line has run.
		builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(AndroidStore.GooglePlay));

		foreach (IAP item in iaps)
		{
			// With a non-empty BackendService.Env, both the product id and the store SKU swap
			// "tb_" for "tbdev_", e.g. "tb_gold_1" becomes "tbdev_gold_1"; BuyProductID and
			// UpdatePricesQuantities apply the same mapping when looking products up.
			string inAppId = (string.IsNullOrEmpty(BackendService.Env)) ? item.id : item.id.Replace("tb_", "tbdev_");  
			string productId = (string.IsNullOrEmpty(BackendService.Env)) ? item.sku : item.sku.Replace("tb_", "tbdev_");
			// The same SKU is registered for both the Apple and Google stores, and every product
			// is consumable, so it can be bought repeatedly.
			builder.AddProduct(inAppId, ProductType.Consumable, new IDs 
			{
				{productId,
					"AppleAppStore"
				},
				{productId,
					"GooglePlay"
				}
			});
		}
		// The result arrives asynchronously in OnInitialized or OnInitializeFailed.
		if (iaps.Count > 0)
			UnityPurchasing.Initialize(this, builder);
	}

	public bool IsInitialized()
	{
		return store_controller != null && store_extension_provider != null;
	}


	//Update prices from store and quantities from in-game
	void UpdatePricesQuantities()
	{
		if (store_controller == null)
		{
			return;
		}

		foreach (var item in iaps)
		{
			string id = (string.IsNullOrEmpty(BackendService.Env)) ? item.id : item.id.Replace("tb_", "tbdev_");
			var product = store_controller.products.WithID(id);
			if (product == null)
			{
				continue;
			}
			// Dictionary.Add throws on a key that is already present.
			marketItemPrices.Add(id, product.metadata.localizedPriceString);
			currencyCode = product.metadata.isoCurrencyCode;
			var myStoreItem = GetItemByID(item.id);
			if (myStoreItem != null)
			{
				// The pack size is read from the first word of the store title: "500 Gold" sets
				// goodCount to 500, while "Gold Pack" fails TryParse and leaves goodCount
				// unchanged.
				string[] words = product.metadata.localizedTitle.Split(' ');
				int x = myStoreItem.goodCount;
				if (int.TryParse(words[0], out x))
				{
					myStoreItem.goodCount = x;
				}
			}
		}
	}

	#region Callbacks
	public void OnPurchaseSuccess(PurchaseEventArgs purchase, string id = null)
	{
		// Rewards are looked up by the store-specific id, so an ItemInfo is found only when its id
		// equals that SKU after the "tbdev" to "tb" mapping.
		var detail = GetItemByID(purchase.purchasedProduct.definition.storeSpecificId);

		ShowStorePage("PurchaseSuccess");

		// Lifetime spend is tracked in USD from the configured usdPrice, not from the localized
		// price the store charged.
		MonoService<ProfileAssistant>.Instance.LocalProfile.TotalPaidByUser += detail.usdPrice;

		// Only GOLD packs add hard currency here; other good types still get the spend tracking
		// and the purchase events below.
		if (detail.goodType == EGoodType.GOLD)
		{
			int oldValue = MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount;
			int addedValue = detail.goodCount;
			MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount += detail.goodCount;
			//Analytics Event
			MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<CurrencyPurchasedEvent>(purchase, (int)detail.goodType, detail.packNumber, detail.usdPrice, oldValue, addedValue);
		}


		Kochava.FireEventStandard(new FireEventParameters(FireEventType.Purchase)
			{
				userId = MonoService<BackendService>.Instance.Client.StateManager.PrimaryId,
				currency = "USD",
				price = detail.usdPrice,
				contentId = purchase.purchasedProduct.definition.storeSpecificId,
				receiptId = purchase.purchasedProduct.transactionID,
				validated = "true"
			});

		TuneSDK.Tune.SetUserId(MonoService<BackendService>.Instance.Client.StateManager.PrimaryId);
		TuneSDK.Tune.MeasureEvent(new TuneSDK.TuneEvent("purchase")
			{
				currencyCode = "USD",
				revenue = detail.usdPrice,
				eventItems = new TuneSDK.TuneItem[]
				{
					new TuneSDK.TuneItem(purchase.purchasedProduct.definition.storeSpecificId)
				},
				advertiserRefId = purchase.purchasedProduct.transactionID
			}
		);



		if (Facebook.Unity.FB.IsLoggedIn)
		{
			Facebook.Unity.FB.LogPurchase(detail.usdPrice, "USD");
		}

		NanigansPlugin.SendPurchaseEvent(purchase.purchasedProduct.definition.storeSpecificId, detail.usdPrice, "USD");

		// Saving after all grants lets the new currency total and spend persist together.
		MonoService<ProfileAssistant>.Instance.SaveLocalProfile();

		// Refresh all the buttons for gold shop
		ItemCounter.RefreshAll();

		// Play buy sound
		AudioAssistant.Shot("Buy");
	}


	public void PurchaseIAP(StorePurchaserIAP uiIAP)
	{
		MonoService<UIAssistant>.Instance.ShowPopup("ConnectingPopup", true);
		// The UI sku is matched against IAP.id, not IAP.sku.
		var iap = GetIAPByID(uiIAP.sku);

		if (iap != null)
		{
			BuyProductID(iap.id);
		}
		else
		{
			Log.Error("PurchaseIAP not found " + uiIAP.sku);
			ShowStorePage("PurchaseCanceled");
		}
	}

	void BuyProductID(string id)
	{
		try
		{
			if (IsInitialized())
			{
				// Adds the dev prefix the same way InitializePurchasing did, so the lookup finds
				// the product registered for the current environment.
				id = (string.IsNullOrEmpty(BackendService.Env)) ? id : id.Replace("tb_", "tbdev_");
				Product product = store_controller.products.WithID(id);

				// On success the ConnectingPopup stays up; it is replaced only when
				// ProcessPurchase, OnPurchaseFailed or OnPurchaseServerValidated shows a result
				// popup.
				if (product != null && product.availableToPurchase)
				{
					// ... observe purchasing via IStoreListener.ProcessPurchase()
					store_controller.InitiatePurchase(product);
				}
				else
				{
					// ... report the unavailability of the product to the user
					Log.Error("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase (" + id + ")");

					ShowStorePage("PurchaseCanceled");
				}
			}
			else
			{
				// ... report the fact Purchasing has not succeeded to initialize
				Log.Error("BuyProductID FAIL. Not initialized. (" + id + ")");

				ShowStorePage("PurchaseCanceled");
			}
		}
		catch (Exception e)
		{
			Log.Error("BuyProductID: FAIL. Exception during purchase. (" + id + ") " + e);

			// Each failure branch shows PurchaseCanceled, which also hides the ConnectingPopup
			// opened by PurchaseIAP.
			ShowStorePage("PurchaseCanceled");
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Log.Error("Unity IAP Purchasing initializing is failed: " + error);
		bPendingInit = false;
	}

	private void OnPurchaseServerValidated(PurchaseEventArgs purchaseEvent, bool isValid)
	{
		if (purchaseEvent == null)
		{
			Log.ErrorThreadSafe("purchaseEvent is null, can't process validation result");
			return;
		}

		// The transaction is confirmed whether or not the backend accepted it, so the store stops
		// redelivering it; an invalid receipt then just grants nothing.
		Product product = store_controller.products.WithID(purchaseEvent.purchasedProduct.definition.id);
		store_controller.ConfirmPendingPurchase(product);

		if (isValid)
		{
			OnPurchaseSuccess(purchaseEvent);
		}
		else
		{
			Log.ErrorThreadSafe("Purchase is not valid. Not granting IAP reward.");
			OnPurchaseFailed(product, PurchaseFailureReason.SignatureInvalid);
		}
	}

	/// <summary>
	/// Returning Pending keeps the transaction open until OnPurchaseServerValidated calls
	/// ConfirmPendingPurchase; Complete is returned only when local validation throws, closing the
	/// transaction without a reward.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		bool validPurchase = true; // Presume valid for platforms with no R.V.

		// Validates the receipt locally against the store key data and the app's bundle identifier
		// before anything is sent to the backend.
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

		try
		{
			var result = validator.Validate(e.purchasedProduct.receipt);
			// One backend verification request is sent for each receipt the validator returns.
			foreach (IPurchaseReceipt receipt in result)
			{
				var platform = string.Empty;
				var jsonReceipt = new Newtonsoft.Json.Linq.JObject();

				GooglePlayReceipt google = receipt as GooglePlayReceipt;
				if (null != google)
				{
					jsonReceipt["packageName"] = google.packageName;
					jsonReceipt["productId"] = google.productID;
					jsonReceipt["purchaseDate"] = google.purchaseDate;
					jsonReceipt["purchaseState"] = google.purchaseState.ToString();
					jsonReceipt["token"] = google.purchaseToken;
					jsonReceipt["transactionId"] = google.transactionID;
					platform = "google";
				}

				AppleInAppPurchaseReceipt apple = receipt as AppleInAppPurchaseReceipt;
				if (null != apple)
				{
					jsonReceipt["cancellationDate"] = apple.cancellationDate;
					jsonReceipt["originalPurchaseDate"] = apple.originalPurchaseDate;
					jsonReceipt["originalTransactionIdentifier"] = apple.originalTransactionIdentifier;
					jsonReceipt["productId"] = apple.productID;
					jsonReceipt["purchaseDate"] = apple.purchaseDate;
					jsonReceipt["quantity"] = apple.quantity.ToString();
					jsonReceipt["subscriptionExpirationDate"] = apple.subscriptionExpirationDate;
					jsonReceipt["transactionId"] = apple.transactionID;

					var payload = string.Empty;
					// The Apple payload is read from the raw Unity receipt JSON; it stays empty
					// when that JSON lacks a "Payload" key.
					var jsonData = MiniJSON.Json.Deserialize(e.purchasedProduct.receipt) as Dictionary<string, object>;
					if (null != jsonData && jsonData.ContainsKey("Payload"))
					{
						payload = jsonData["Payload"].ToString();
					}
					jsonReceipt["payload"] = payload;
					platform = "apple";
				}

				MonoService<BackendService>.Instance.VerifyPurchaseData(platform, jsonReceipt, e);
			}
		}
		catch (IAPSecurityException reason)
		{
			Log.Error("Invalid receipt, not unlocking content: " + reason);
			validPurchase = false;
			// PurchaseCanceled also hides the ConnectingPopup left open by PurchaseIAP.
			ShowStorePage("PurchaseCanceled");
		}

		if (validPurchase)
		{
			return PurchaseProcessingResult.Pending;
		}

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		// A null product is tolerated so the failure can still be logged and the popup shown.
		var productId = i != null ? i.definition.id : string.Empty;
		Log.ErrorThreadSafe("Purchase failed: " + productId + " " + p);
		ShowStorePage("PurchaseCanceled");
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		bPendingInit = false;
		store_controller = controller;
		store_extension_provider = extensions;

		// Runs before the retry branch, so prices and pack sizes are in place when the store page
		// opens.
		UpdatePricesQuantities();

		// this is for retry - if the menu was already open and connection was brought back online (internet dropped).
		if (_waitForConnecting != null)
		{
			MonoService<UIAssistant>.Instance.HidePopup("ConnectingPopup", true);
			StopCoroutine(_waitForConnecting);
			ShowScreenStore();
		}
	}

	public void TestPurchase()
	{
		// Goes through the same environment remapping as a real purchase, so in a dev environment
		// it buys "tbdev_test_iap_1".
		this.BuyProductID("tb_test_iap_1");
	}
	#endregion

	#region Platform
	public static EStorePlatform GetStorePlatform()
	{
		EStorePlatform platform = EStorePlatform.UNKNOWN;

		platform = EStorePlatform.GOOGLE;

		return platform;
	}

	public static EStorePlatform Android_getMarketPlace()
	{
		EStorePlatform marketPlatform = EStorePlatform.UNKNOWN;
		string installer = string.Empty;

		// Call onto getInstallerPackageName, which specifies the package that installed our .apk
		if (!Application.isEditor)
		{
			string applicationIdentifier = Application.bundleIdentifier;
			AndroidJavaObject packageManager = Android_getPackageManager();
			installer = packageManager.Call<string>("getInstallerPackageName", applicationIdentifier);
			if (installer == null)
			{
				installer = string.Empty;
			}
		}

		if (!string.IsNullOrEmpty(installer))
		{
			string lowerCaseInstallerString = installer.ToLowerInvariant();
			// Checked before Amazon, so an installer name containing both words maps to GOOGLE;
			// the Play Store installer "com.android.vending" matches here.
			if (lowerCaseInstallerString.Contains("android"))
			{
				marketPlatform = EStorePlatform.GOOGLE;
			}
			else if (lowerCaseInstallerString.Contains("amazon"))
			{
				marketPlatform = EStorePlatform.AMAZON;
			}
		}

		return marketPlatform;
	}


	private static AndroidJavaObject Android_getPackageManager()
	{
		AndroidJavaObject packageManager = null;
		// In the editor there is no Android activity, so null is returned; Android_getMarketPlace
		// calls this only outside the editor.
		if (!Application.isEditor)
		{
			AndroidJavaClass unityJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activityJavaObject = unityJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			packageManager = activityJavaObject.Call<AndroidJavaObject>("getPackageManager");
		}

		return packageManager;
	}
	#endregion

	#region StorePage & Popup
	public void ShowStorePage(string popup, bool bInstant = false)
	{
		// The popup that tells how a purchase ended replaces the ConnectingPopup that PurchaseIAP shows.
		MonoService<UIAssistant>.Instance.HidePopup("ConnectingPopup", true);
		MonoService<UIAssistant>.Instance.ShowPopup(popup, bInstant);
		// Remembered so the obsolete OnClosePopup can hide whichever result popup was shown last.
		_lastPopup = popup;
	}

	[Obsolete("Please use the GenericStorePopup.CloseStorePopup() method")]
	void OnClosePopup()
	{
		Debug.LogWarning("Please use the GenericStorePopup.CloseStorePopup() method");
		MonoService<UIAssistant>.Instance.HidePopup(_lastPopup, false);
	}
	#endregion

	#region StoreMenu
	void OnOpenStore()
	{
		// We can overlay our live UI state on top of the content downloaded from server, but we cannot
		// overlay any new activations that were turned on in the server data.
		if (!BackendService.IsOffline && IsInitialized())
		{
			ShowScreenStore();
		}
		else
		{
			MonoService<UIAssistant>.Instance.ShowPopup("ConnectingPopup", true);
		}

		// Only one service-info request runs at a time; repeated opens still refresh the screen
		// above but do not queue more requests.
		if (_waitForGetServiceInfo)
		{
			return;
		}

		//before showing new UI, we want to pull down new data from the server
		_waitForGetServiceInfo = true;
		MonoService<BackendService>.Instance.GetServiceInfo(BackendService.TGServiceTypes.VAULT, (info) =>
			{
				_waitForGetServiceInfo = false;

				//always show a "no connection" UI if there's no connection
				if (BackendService.IsOffline)
				{
					MonoService<UIAssistant>.Instance.HidePopup("ConnectingPopup", true);
					MonoService<UIAssistant>.Instance.HidePage("Store");
					ShowStorePage("NoConnectionPopup");

					return;
				}

				if (IsInitialized())
				{
					MonoService<UIAssistant>.Instance.HidePopup("ConnectingPopup", true);
					ShowScreenStore();
				}
				else
				{
					InitializePurchasing();

					if (_waitForConnecting == null)
					{
						// Only one timeout runs at a time; if initialization completes first,
						// OnInitialized stops it and opens the store itself.
						_waitForConnecting = StartCoroutine(ConnectingPopupTimeout(10f));
					}
				}
			});
	}

	protected void ShowScreenStore()
	{
		// Avoids reopening the Store page when it is already active, since this runs from several
		// paths: OnOpenStore, its callback, OnInitialized and the timeout.
		if (!MonoService<UIAssistant>.Instance.isScreenActive("Store"))
		{
			MonoService<UIAssistant>.Instance.ShowPage("Store", false, true);
		}
	}

	public void ShowStore()
	{
		SharedCore.Messenger.Broadcast(OpenStore);
	}

	IEnumerator ConnectingPopupTimeout(float seconds)
	{
		MonoService<UIAssistant>.Instance.ShowPopup("ConnectingPopup", false);
		// Real time is used so the 10-second limit holds even when Time.timeScale is changed or
		// zero.
		float ConnectionExpireTime = Time.realtimeSinceStartup + seconds;

		//Wait for initialization if time hasn't run out
		while (Time.realtimeSinceStartup < ConnectionExpireTime && !IsInitialized())
		{
			yield return 0;
		}

		MonoService<UIAssistant>.Instance.HidePopup("ConnectingPopup", true);
		yield return 0;

		switch (IsInitialized())
		{
			case true:
			{
				ShowScreenStore();
				break;
			}
			case false:
			// NoConnectionPopup is shown only if the ConnectingPopup still reports as active after
			// being hidden, so the error appears only while that popup is up.
			if (MonoService<UIAssistant>.Instance.isScreenActive("ConnectingPopup"))
				{
					ShowStorePage("NoConnectionPopup");
				}
				break;
		}

		_waitForConnecting = null;
	}
	#endregion

	public void WriteAmazonSandboxJson()
	{
		// Depends on builder from InitializePurchasing; before that call the field is null.
		builder.Configure<IAmazonConfiguration>().WriteSandboxJSON(Instance.builder.products);
	}
}
