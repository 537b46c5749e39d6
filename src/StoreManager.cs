/*
 * Connects the game's store screens to Google Play in-app billing through the Prime31 GoogleIAB
 * plugin, a single shared instance. Initialize registers the billing callbacks and starts billing.
 * When billing is supported, an inventory query follows; its result sets prices on packs, bundles,
 * the premium upgrade and price tiers, restores owned purchases, and then notifies registered
 * listeners. PurchaseItem and PurchasePremiumUpgrade remember the item being bought in
 * currentPurchasableItem; the success or failure callback completes that item, sends analytics and
 * then clears it. In the Unity editor the store calls are skipped and results are simulated
 * locally.
 */
using Jigsaw.UI;
using KochavaUnity;
using IXTADOR.Core.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prime31;
using System.Collections.Generic;

public class StoreManager
{
	/// <summary>
	/// Store result codes that are checked by this class; -1005 is the only one treated as a user
	/// cancel, and codes 2 to 9 key the error messages built in the constructor.
	/// </summary>
	public const int BILLING_RESPONSE_RESULT_USER_CANCELED = -1005;

	public const int BILLING_RESPONSE_RESULT_SERVICE_UNAVAILABLE = 2;

	public const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;

	public const int BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 4;

	public const int BILLING_RESPONSE_RESULT_DEVELOPER_ERROR = 5;

	public const int BILLING_RESPONSE_RESULT_ERROR = 6;

	public const int BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 7;

	public const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

	public const int BILLING_RESPONSE_RESULT_ITEM_MISMATCH = 9;

	/// <summary>
	/// Converted to a string and sent with the server download that follows a successful purchase.
	/// </summary>
	public JigsawAnalytics.StoreEntryPoint StoreEntryPoint;

	public StoreData.StoreCategory CurrentCategory;

	/// <summary>
	/// The item whose purchase is in flight; set by the purchase methods and read by the purchase
	/// callbacks and trackPurchase, which cleared it only after the result is handled.
	/// </summary>
	private PurchasableItem currentPurchasableItem;

	private bool isBillingSupported;

	/// <summary>
	/// When true, the next successful inventory query also restores owned purchases and then resets
	/// the flag; Initialize sets it, so the first query after start-up restores.
	/// </summary>
	public bool isRestoringPurchases;

	/// <summary>
	/// False only for queries started by RestorePurchases, so only those show a "Restore Failed"
	/// popup when the query fails.
	/// </summary>
	private bool manualStoreCheck;

	private bool isCallbackRegistered;

	private PurchasableItem premiumUpgradePurchasable;

	private List<IQueryInventoryListener> queryInventoryListeners;

	private Dictionary<int, string> billingErrorMessagesDictionary;

	public bool IsStoreAvailable;

	private bool hasPrices;

	/// <summary>
	/// Navigation path captured by SavePurchaseLocation when a purchase starts and attached to
	/// every purchase analytics event as PurchaseLocation.
	/// </summary>
	public static NavigationPath<LocationNode> StoreEntryPath = new NavigationPath<LocationNode>();

	public static string PurchaseLocation = string.Empty;

	private static StoreManager instance;

	public bool IsBillingSupported => isBillingSupported;

	public bool HasPrices => hasPrices;

	/// <summary>
	/// Created lazily on first access; the constructor registers no callbacks, so Initialize must
	/// still be called.
	/// </summary>
	public static StoreManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new StoreManager();
			}
			return instance;
		}
	}

	public StoreManager()
	{
		queryInventoryListeners = new List<IQueryInventoryListener>();
		// Codes with no entry, including the user-cancel code, fall back to the generic message in
		// GetPurchaseErrorMessage.
		Dictionary<int, string> messages = new Dictionary<int, string>();
		messages.Add(BILLING_RESPONSE_RESULT_SERVICE_UNAVAILABLE, "Please check your network connection.");
		messages.Add(BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE, "Billing is not supported for this item, please contact customer support.");
		messages.Add(BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE, "This item is not available for puchase, please contact customer support.");
		messages.Add(BILLING_RESPONSE_RESULT_DEVELOPER_ERROR, "Error Code 5: Oops! Something went wrong, please contact customer support.");
		messages.Add(BILLING_RESPONSE_RESULT_ERROR, "Error Code 6: Oops! Something went wrong, please contact customer support.");
		messages.Add(BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED, "Sorry, you already own this item!");
		messages.Add(BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED, "Sorry, you cannot use this item!");
		messages.Add(BILLING_RESPONSE_RESULT_ITEM_MISMATCH, "Error Code 6: Oops! Something went wrong, please contact customer support.");
		billingErrorMessagesDictionary = messages;
		IsStoreAvailable = true;
	}

	public static void SavePurchaseLocation()
	{
		PurchaseLocation = StoreEntryPath.GetPath();
	}

	public void Initialize()
	{
		IXTADOR.Core.LoadingManager.Instance.ShowIndicator();
		// The flag keeps repeated Initialize calls from subscribing the same handlers twice, which
		// would run every callback twice.
		if (!isCallbackRegistered)
		{
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			isCallbackRegistered = true;
		}
		isRestoringPurchases = true;
		string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		if (!UnityEngine.Application.isEditor)
		{
			GoogleIAB.init(publicKey);
		}
		// The editor has no billing service, so billing is reported as supported right away, which
		// also starts the first inventory query.
		if (UnityEngine.Application.isEditor)
		{
			billingSupportedEvent();
		}
	}

	/// <summary>
	/// Clears all inventory listeners and, on device, detaches the billing handlers attached in
	/// Initialize.
	/// </summary>
	public void Cleanup()
	{
		queryInventoryListeners.Clear();
		if (!UnityEngine.Application.isEditor)
		{
			GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
			GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		}
	}

	/// <summary>
	/// A null bundle falls back to a new default PremiumUpgradePurchasable, so the method always
	/// buys some premium item when billing is supported; if billing is unsupported it returns
	/// without any callback.
	/// </summary>
	public void PurchasePremiumUpgrade(PurchasableItem bundle)
	{
		if (!isBillingSupported)
		{
			return;
		}
		premiumUpgradePurchasable = bundle;
		if (premiumUpgradePurchasable == null)
		{
			premiumUpgradePurchasable = new PremiumUpgradePurchasable();
		}
		currentPurchasableItem = premiumUpgradePurchasable;
		Pridedex.Logging.Journal.LogInfo(this, "[StoreManager] buying premium upgrade : " + premiumUpgradePurchasable.Sku + " SKU = " + currentPurchasableItem.GetType().ToString());
		// In the editor a synthetic purchase record with the same SKU is passed straight to the
		// success handler, so the SKU check there passes.
		if (UnityEngine.Application.isEditor)
		{
			purchaseSucceededEvent(CreatedPurchaseData(currentPurchasableItem.Sku));
		}
		else
		{
			GoogleIAB.purchaseProduct(premiumUpgradePurchasable.Sku);
		}
	}

	public void PurchaseItem(PurchasableItem argPurchasableItem)
	{
		if (!isBillingSupported)
		{
			return;
		}
		currentPurchasableItem = argPurchasableItem;
		// Captured here so the purchase events sent later carry the screen path that was active
		// when the purchase began.
		SavePurchaseLocation();
		if (UnityEngine.Application.isEditor)
		{
			// In the editor, the result is delayed by half a second through a method invoked by
			// name on LoadingManager instead of a store call.
			IXTADOR.Core.LoadingManager.Instance.Invoke("DelayedPurchaseCall", 0.5f);
		}
		else
		{
			GoogleIAB.purchaseProduct(argPurchasableItem.Sku);
		}
	}

	/// <summary>
	/// Completes the current item with a synthetic purchase; it requires currentPurchasableItem to
	/// still be set.
	/// </summary>
	public void DelayedTestPurchaseResult()
	{
		purchaseSucceededEvent(CreatedPurchaseData(currentPurchasableItem.Sku));
	}

	public void QueryInventory(bool manual = false)
	{
		Pridedex.Logging.Journal.LogDebug(this, "Query inventory started");
		IXTADOR.Core.LoadingManager.Instance.ShowIndicator();
		// Remembered for the failure handler: false makes a failed query show the restore-failed
		// popup.
		manualStoreCheck = manual;
		// The query covers every puzzle pack SKU from PuzzlePackManager plus the fixed premium,
		// bundle and tier SKUs below; prices come back only for SKUs listed here.
		List<string> skus = new List<string>(UnitySingleton<PuzzlePackManager>.Instance.allPuzzlePackSkus());
		skus.Add("com.cyvovel.jigsaw.iap.premium");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.bundle_17.group_1");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.bundle_2.group_1");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.bundle_4.group_2");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.bundle_13.group_3");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.bundle_9.group_4");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.tier_1");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.tier_2");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.tier_3");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.tier_4");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.tier_5");
		skus.Add("com.cyvovel.jigsawpuzzle.iap.tier_20");
		if (!UnityEngine.Application.isEditor)
		{
			GoogleIAB.queryInventory(skus.ToArray());
		}
		if (UnityEngine.Application.isEditor)
		{
			// In the editor no store query runs; a method invoked by name on LoadingManager after
			// three seconds stands in for the result.
			IXTADOR.Core.LoadingManager.Instance.Invoke("DelayedEditorInventoryCall", 3f);
		}
	}

	public void TestQueryInventorySuccessful()
	{
		// Runs the success path with no purchases and no SKU data, so only the editor's fixed tier
		// prices, if any, are applied and listeners are told it succeeded.
		queryInventorySucceededEvent(GetTestRestore(), new List<GoogleSkuInfo>());
	}

	private void BroadcastResult(QueryInventoryResult result)
	{
		int count = queryInventoryListeners.Count;
		// Walking from the end lets a listener remove itself during its callback without causing
		// another listener to be skipped.
		for (int index = count - 1; index >= 0; index--)
		{
			if (queryInventoryListeners[index] != null)
			{
				queryInventoryListeners[index].QueryInventoryFinished(result);
			}
		}
	}

	/// <summary>
	/// Three outcomes: without billing, listeners get Failed at once; with useCached, listeners get
	/// Succeeded unless the network is down, and no query runs; otherwise a fresh non-manual query
	/// runs with restoring enabled and the result arrives through the inventory callbacks.
	/// </summary>
	public void RestorePurchases(bool useCached = false)
	{
		if (!IsBillingSupported)
		{
			BroadcastResult(QueryInventoryResult.Failed);
		}
		else if (!useCached)
		{
			JigsawMenuManager.Instance.ShowLoading(true);
			isRestoringPurchases = true;
			QueryInventory(false);
		}
		else
		{
			QueryInventoryResult result = QueryInventoryResult.Succeeded;
			if (!UnitySingleton<NetworkManager>.Instance.IsInternetAvailable())
			{
				result = QueryInventoryResult.Failed;
			}
			BroadcastResult(result);
		}
	}

	public string GetPurchaseErrorMessage(int argErrorId)
	{
		if (billingErrorMessagesDictionary.ContainsKey(argErrorId))
		{
			return billingErrorMessagesDictionary[argErrorId];
		}
		return "Unknown error, please contact customer support!";
	}

	public List<GooglePurchase> GetTestRestore()
	{
		List<GooglePurchase> purchases = new List<GooglePurchase>();
		return purchases;
	}

	public static bool IsPremiumUnlocked()
	{
		// Reads the persisted premium flag from the game globals.
		DataVar<bool> premiumUser = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.PREMIUM_USER, true);
		return premiumUser.Value;
	}

	/// <summary>
	/// Returns true only when the flag changes from false to true, so callers can tell a new unlock
	/// from an existing one; it is saved to disk only when save is true.
	/// </summary>
	public static bool UnlockPremiumUser(bool save = false)
	{
		DataVar<bool> premiumUser = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.PREMIUM_USER, true);
		if (premiumUser.Value)
		{
			return false;
		}
		premiumUser.Value = true;
		if (save)
		{
			DataManager.Instance.Save();
		}
		return true;
	}

	/// <summary>
	/// Builds an in-memory purchase record for editor simulation: the given productId, purchase
	/// state 0, the current time in ticks, placeholder order and token text, and an empty
	/// originalJson.
	/// </summary>
	private GooglePurchase CreatedPurchaseData(string productId)
	{
		return new GooglePurchase(new Dictionary<string, object>
		{
			{
				"packageName",
				"testpremium"
			},
			{
				"orderId",
				"testorderId"
			},
			{
				"productId",
				productId
			},
			{
				"developerPayload",
				"testdeveloperPayload"
			},
			{
				"type",
				string.Empty
			},
			{
				"purchaseTime",
				System.DateTime.Now.Ticks
			},
			{
				"purchaseState",
				0
			},
			{
				"purchaseToken",
				"testtoken"
			},
			{
				"signature",
				"testsignature"
			},
			{
				"originalJson",
				string.Empty
			}
		});
	}

	/// <summary>
	/// Each product id is matched by substring in order: pack, then premium, then bundle; ids
	/// matching none are ignored. Items are completed with OnSuccessfulPurchase(false), whereas a
	/// live purchase passes true.
	/// </summary>
	private void RestorePurchases(List<GooglePurchase> purchases)
	{
		bool restored = false;
		for (int i = 0; i < purchases.Count; i++)
		{
			GooglePurchase googlePurchase = purchases[i];
			Pridedex.Logging.Journal.LogInfo(this, "[RestorePurchases = " + googlePurchase.packageName + " id = " + googlePurchase.productId);
			if (googlePurchase.productId.Contains("iap.pack"))
			{
				PuzzlePack puzzlePack = UnitySingleton<PuzzlePackManager>.Instance.packForBundleId(googlePurchase.productId);
				if (puzzlePack != null && puzzlePack.OnSuccessfulPurchase(false))
				{
					Pridedex.Logging.Journal.LogInfo(this, "RESTRORED = " + puzzlePack.ID);
					restored = true;
				}
			}
			else if (googlePurchase.productId.Contains("iap.premium"))
			{
				Pridedex.Logging.Journal.LogInfo(this, "RESTRORED PREMIUM = " + googlePurchase.productId);
				// OR-ing keeps restored true once any item was newly restored; an already-premium
				// user adds false here.
				restored |= UnlockPremiumUser(false);
			}
			else if (googlePurchase.productId.Contains("iap.bundle"))
			{
				Pridedex.Logging.Journal.LogInfo(this, "RESTRORED PREMIUM From Bundle = " + googlePurchase.productId);
				// Example: an id ending "iap.bundle_17.group_1" splits on dots, and the
				// "bundle_17" part yields bundleID 17 while "group_1" yields groupId 1; int.Parse
				// throws when the text after the underscore is not a number.
				string[] parts = googlePurchase.productId.Split('.');
				int bundleID = 0;
				int groupId = 0;
				for (int j = 0; j < parts.Length; j++)
				{
					if (parts[j].Contains("bundle_"))
					{
						bundleID = int.Parse(parts[j].Split('_')[1]);
					}
					else if (parts[j].Contains("group_"))
					{
						groupId = int.Parse(parts[j].Split('_')[1]);
					}
				}
				PremiumBundle premiumBundle = UnitySingleton<PremiumBundleManager>.Instance.BundleForId(bundleID);
				restored |= premiumBundle.OnSuccessfulPurchase(false);
			}
		}
		// Owned pack data is refreshed once after the loop, and only if at least one item was
		// actually restored.
		if (restored)
		{
			UnitySingleton<PuzzlePackManager>.Instance.UpdateOwnedPackData();
		}
		else
		{
			Pridedex.Logging.Journal.LogDebug(this, "Nothing to Restore");
		}
	}

	private void billingSupportedEvent()
	{
		isBillingSupported = true;
		IXTADOR.Core.LoadingManager.Instance.HideIndicator(false);
		// The query is marked manual, so a failure at start-up shows no restore popup.
		QueryInventory(true);
	}

	private void billingNotSupportedEvent(string error)
	{
		isBillingSupported = false;
		IXTADOR.Core.LoadingManager.Instance.HideIndicator(false);
	}

	private void purchaseSucceededEvent(GooglePurchase argPurchase)
	{
		// The store result is applied only when its SKU matches the item this class is waiting on;
		// a mismatch shows the mismatch message and leaves the item untouched.
		// currentPurchasableItem must be set before this runs.
		if (argPurchase.productId.Equals(currentPurchasableItem.Sku))
		{
			Pridedex.Logging.Journal.LogInfo(this, "Called for " + currentPurchasableItem.Sku + "  type = " + currentPurchasableItem.GetType().ToString());
			currentPurchasableItem.OnSuccessfulPurchase(true);
			Tracker.SendEvent(new KochavaEvent(KochavaEventType.Purchase)
			{
				description = currentPurchasableItem.Sku,
				price = (float)currentPurchasableItem.Price,
				currency = currentPurchasableItem.CurrencyCode
			});
			string presetItemName = currentPurchasableItem.Name;
			long iapPrice = currentPurchasableItem.PriceMicros;
			string iapCurrency = currentPurchasableItem.CurrencyCode;
			string iapData = argPurchase.originalJson;
			string iapSignature = argPurchase.signature;
			// Arguments for the Leanplum Android call, in this order: item name, price in micros,
			// currency code, the store's original JSON and its signature.
			object[] parameters = new object[5] { presetItemName, iapPrice, iapCurrency, iapData, iapSignature };
			// The Java class exists only on Android devices; any exception from the call is logged
			// and the purchase is still completed and tracked.
			if (!UnityEngine.Application.isEditor)
			{
				try
				{
					UnityEngine.AndroidJavaClass leanplum = new UnityEngine.AndroidJavaClass("com.leanplum.Leanplum");
					leanplum.CallStatic("trackGooglePlayPurchase", parameters);
				}
				catch (System.Exception appException)
				{
					Pridedex.Logging.Journal.LogError(this, "Failed to log Leanplum purchase: " + appException.Message);
				}
			}
			// Must run before currentPurchasableItem is cleared below, because trackPurchase reads
			// the item's details from that field.
			trackPurchase(PurchaseStatus.Success, null, 0);
		}
		else
		{
			Pridedex.Logging.Journal.LogError(this, "Bad purchase callback " + argPurchase.productId + " not equals to " + currentPurchasableItem.Sku);
			JigsawMenuManager.Instance.PopOverlay();
			JigsawMenuManager.Instance.ShowAlertPopup(GetPurchaseErrorMessage(BILLING_RESPONSE_RESULT_ITEM_MISMATCH), null, string.Empty, "Ok");
		}
		currentPurchasableItem = null;
	}

	private void purchaseFailedEvent(string error, int response)
	{
		// A user cancel is tracked without message or code; any other response is tracked as a
		// failure carrying both the error text and code.
		if (response == BILLING_RESPONSE_RESULT_USER_CANCELED)
		{
			trackPurchase(PurchaseStatus.Canceled, null, 0);
		}
		else
		{
			trackPurchase(PurchaseStatus.Failed, error, response);
		}
		// Null when no purchase started through this class is in flight, so the failure is tracked
		// but no item is told.
		if (currentPurchasableItem != null)
		{
			currentPurchasableItem.OnFailedPurchase(response);
		}
		currentPurchasableItem = null;
	}

	private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		Pridedex.Logging.Journal.LogDebug(this, "Query inventory successful");
		for (int i = 0; i < skus.Count; i++)
		{
			GoogleSkuInfo googleSkuInfo = skus[i];
			// The divisor is 1,000,000 (100000000 with two decimal places), turning micros into
			// currency units: 1990000 micros becomes 1.99.
			decimal price = (decimal)googleSkuInfo.priceAmountMicros / new decimal(100000000, 0, 0, false, 2);
			char[] trimChars = new char[12]
			{
				'0',
				'1',
				'2',
				'3',
				'4',
				'5',
				'6',
				'7',
				'8',
				'9',
				',',
				'.'
			};
			// Trimming digits, commas and dots from both ends leaves the symbol, for example
			// "$1.99" becomes "$".
			string currencySymbol = googleSkuInfo.price.Trim(trimChars);
			if (googleSkuInfo.productId.Contains("iap.premium"))
			{
				premiumUpgradePurchasable = new PremiumUpgradePurchasable();
				premiumUpgradePurchasable.Desc = googleSkuInfo.description;
				premiumUpgradePurchasable.Name = googleSkuInfo.title;
				premiumUpgradePurchasable.SetPrice(price);
				premiumUpgradePurchasable.SetCurrencySymbol(currencySymbol);
				premiumUpgradePurchasable.SetCurrencyCode(googleSkuInfo.priceCurrencyCode);
				premiumUpgradePurchasable.SetPriceMicros(googleSkuInfo.priceAmountMicros);
			}
			else if (googleSkuInfo.productId.Contains("iap.pack"))
			{
				// The pack id is the text after the last underscore, so "…pack_12" gives 12; ids
				// with no matching pack are skipped.
				string packIdText = googleSkuInfo.productId.Substring(googleSkuInfo.productId.LastIndexOf('_') + 1);
				int id = int.Parse(packIdText);
				PuzzlePack puzzlePack = UnitySingleton<PuzzlePackManager>.Instance.packForID(id);
				if (puzzlePack == null)
				{
					continue;
				}
				puzzlePack.SetPrice(price);
				puzzlePack.SetCurrencySymbol(currencySymbol);
				puzzlePack.SetCurrencyCode(googleSkuInfo.priceCurrencyCode);
				puzzlePack.SetPriceMicros(googleSkuInfo.priceAmountMicros);
			}
			else if (googleSkuInfo.productId.Contains("iap.bundle"))
			{
				string[] parts = googleSkuInfo.productId.Split('.');
				int bundleID = 0;
				int groupId = 0;
				for (int j = 0; j < parts.Length; j++)
				{
					if (parts[j].Contains("bundle_"))
					{
						bundleID = int.Parse(parts[j].Split('_')[1]);
					}
					else if (parts[j].Contains("group_"))
					{
						groupId = int.Parse(parts[j].Split('_')[1]);
					}
				}
				PremiumBundle premiumBundle = UnitySingleton<PremiumBundleManager>.Instance.BundleForId(bundleID);
				// BundleForId is dereferenced directly, so a bundle id from the store must be
				// known to PremiumBundleManager.
				premiumBundle.Name = googleSkuInfo.title;
				premiumBundle.SetPrice(price);
				premiumBundle.SetCurrencySymbol(currencySymbol);
				premiumBundle.SetCurrencyCode(googleSkuInfo.priceCurrencyCode);
				premiumBundle.SetPriceMicros(googleSkuInfo.priceAmountMicros);
				premiumBundle.GroupId = groupId;
			}
			else if (googleSkuInfo.productId.Contains("iap.tier"))
			{
				if (!googleSkuInfo.productId.Contains("_"))
				{
					return;
				}
				int tier = 0;
				// The tier number is the text after the first underscore, e.g. "…iap.tier_20"
				// gives 20; TryParse skips ids where it is not a number.
				if (int.TryParse(googleSkuInfo.productId.Split('_')[1], out tier))
				{
					PriceTiers.Instance.addPriceTier(tier, price);
				}
			}
		}
		// Fixed tier prices for the editor: 0.99, 1.99, 2.99, 3.99, 4.99 and 19.99 for tiers 1 to
		// 5 and 20, each decimal built with two decimal places.
		if (UnityEngine.Application.isEditor)
		{
			PriceTiers.Instance.addPriceTier(1, new decimal(99, 0, 0, false, 2));
			PriceTiers.Instance.addPriceTier(2, new decimal(199, 0, 0, false, 2));
			PriceTiers.Instance.addPriceTier(3, new decimal(299, 0, 0, false, 2));
			PriceTiers.Instance.addPriceTier(4, new decimal(399, 0, 0, false, 2));
			PriceTiers.Instance.addPriceTier(5, new decimal(499, 0, 0, false, 2));
			PriceTiers.Instance.addPriceTier(20, new decimal(1999, 0, 0, false, 2));
		}
		// Restoring happens before listeners are notified, so they see the owned state already
		// updated.
		if (isRestoringPurchases)
		{
			isRestoringPurchases = false;
			RestorePurchases(purchases);
		}
		int count = queryInventoryListeners.Count;
		for (int index = count - 1; index >= 0; index--)
		{
			IQueryInventoryListener queryInventoryListener = queryInventoryListeners[index];
			if (queryInventoryListener != null)
			{
				queryInventoryListener.QueryInventoryFinished(QueryInventoryResult.Succeeded);
			}
		}
		hasPrices = true;
		IsStoreAvailable = true;
		IXTADOR.Core.LoadingManager.Instance.HideIndicator(false);
	}

	private void queryInventoryFailedEvent(string error)
	{
		Pridedex.Logging.Journal.LogDebug(this, "[StoreManager] query inventory failed");
		IXTADOR.Core.LoadingManager.Instance.HideIndicator(false);
		// Cleared so that a later successful query does not restore unless RestorePurchases or
		// Initialize sets the flag again.
		isRestoringPurchases = false;
		int count = queryInventoryListeners.Count;
		for (int index = count - 1; index >= 0; index--)
		{
			if (queryInventoryListeners[index] != null)
			{
				queryInventoryListeners[index].QueryInventoryFinished(QueryInventoryResult.Failed);
			}
		}
		if (!manualStoreCheck)
		{
			manualStoreCheck = false;
			if (JigsawMenuManager.Instance != null)
			{
				JigsawMenuManager.Instance.ShowLoading(false);
				JigsawMenuManager.Instance.ShowAlertPopup("Restore Failed", null, "We were unable to restore your purchases. Please try again later.", "Ok");
			}
			else
			{
				Pridedex.Logging.Journal.LogError(this, "Fired too early!!");
			}
		}
		// A later successful query sets this back to true.
		IsStoreAvailable = false;
	}

	public PurchasableItem GetBasePremiumPurchase()
	{
		return premiumUpgradePurchasable;
	}

	public void SetStoreUnavailable()
	{
		IsStoreAvailable = false;
	}

	/// <summary>
	/// Returns false and adds nothing when the listener is already registered, so each listener is
	/// notified at most once per result.
	/// </summary>
	public bool AddQueryInventoryListener(IQueryInventoryListener listener)
	{
		if (queryInventoryListeners.Contains(listener))
		{
			return false;
		}
		queryInventoryListeners.Add(listener);
		return true;
	}

	public bool RemoveQueryInventoryListener(IQueryInventoryListener listener)
	{
		if (queryInventoryListeners.Contains(listener))
		{
			queryInventoryListeners.Remove(listener);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads currentPurchasableItem, so callers must invoke it before that field is cleared. Puzzle
	/// packs report id, tag and pack type 0; a premium upgrade reports only name, purchase id and
	/// price, leaving type at -1; any other item logs an error and reports empty values and zero
	/// price.
	/// </summary>
	private void trackPurchase(PurchaseStatus status, string statusMessage = null, int statusCode = 0)
	{
		string presetItemId = string.Empty;
		string itemName = string.Empty;
		string inAppPurchaseID = string.Empty;
		decimal inAppPurchasePrice = 0m;
		string packTag = null;
		int packType = -1;
		PuzzlePack puzzlePack = currentPurchasableItem as PuzzlePack;
		if (puzzlePack != null)
		{
			presetItemId = string.Format("{0}", puzzlePack.ID);
			itemName = puzzlePack.Name;
			inAppPurchaseID = puzzlePack.GetInAppPurchaseID();
			inAppPurchasePrice = currentPurchasableItem.Price;
			packTag = puzzlePack.GetPackTag();
			packType = 0;
		}
		else
		{
			PremiumUpgradePurchasable premiumUpgradePurchasable = currentPurchasableItem as PremiumUpgradePurchasable;
			if (premiumUpgradePurchasable != null)
			{
				inAppPurchaseID = premiumUpgradePurchasable.GetInAppPurchaseID();
				itemName = premiumUpgradePurchasable.Name;
				inAppPurchasePrice = premiumUpgradePurchasable.Price;
			}
			else
			{
				Pridedex.Logging.Journal.LogError($"PurchasableItem not identified as Puzzle Pack or Upgrade: {(currentPurchasableItem != null ? currentPurchasableItem.Name : "null")}");
			}
		}
		switch (status)
		{
		case PurchaseStatus.Canceled:
			if (currentPurchasableItem is PremiumUpgradePurchasable)
			{
				AnalyticsManager.SendEvent(new PurchaseUpgradeCancelEvent(itemName, inAppPurchaseID, inAppPurchasePrice, PurchaseLocation));
			}
			else
			{
				AnalyticsManager.SendEvent(new PurchaseCancelEvent(presetItemId, itemName, presetItemId, inAppPurchasePrice, packTag, packType, PurchaseLocation));
			}
			break;
		case PurchaseStatus.Success:
			AnalyticsManager.SendEvent(new PurchaseConfirmationEvent(presetItemId, itemName, inAppPurchaseID, inAppPurchasePrice, packTag, packType, PurchaseLocation));
			// Besides the analytics event, a success also starts a download that carries the store
			// entry point text and the purchase id.
			UnitySingleton<DownloadManager>.Instance.Download(new IapPhpDownload(JigsawAnalytics.StringForStoreEntryPoint(StoreEntryPoint), inAppPurchaseID), true, false, false);
			break;
		case PurchaseStatus.Failed:
			AnalyticsManager.SendEvent(new PurchaseFailedEvent(presetItemId, itemName, inAppPurchaseID, inAppPurchasePrice, packTag, packType, statusCode, statusMessage, PurchaseLocation));
			break;
		case PurchaseStatus.Unknown:
			AnalyticsManager.SendEvent(new PurchaseFailedEvent(presetItemId, itemName, inAppPurchaseID, inAppPurchasePrice, packTag, packType, statusCode, statusMessage, PurchaseLocation));
			break;
		}
	}

	/// <summary>
	/// None has no branch in trackPurchase, so it sends no event; Unknown is reported the same way
	/// as Failed.
	/// </summary>
	private enum PurchaseStatus
	{
		None,
		Canceled,
		Success,
		Failed,
		Unknown
	}
}
