using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

/// <summary>
/// Store listener, created lazily. Only the no-ads non-consumable is configured.
/// </summary>
public class Purchaser : IStoreListener {
	private static Purchaser s_Instance;
	private int m_LootIndex;

	/// <summary>
	/// This is set only in OnInitialized. Init skips setup once it is non-null.
	/// </summary>
	private IStoreController s_StoreController;

	// The Unity Purchasing system.
	private IExtensionProvider s_StoreExtensionProvider;
	// The store-specific Purchasing subsystems.

	private static readonly string[] s_NonConsumables = {
		"no.ads_1",
	};

	private static readonly string[] s_AppleStoreIDs = {
	};

	private static readonly string[] s_AndroidStoreIDs = {
	};

	private static readonly string[] s_WindowStoreIDs = {
	};

	public static Product[] Products;

	private static readonly int[] s_Rewards = { 10000, 33300, 60500, 250000, 610000, 10000000 };

	public static Purchaser Instance {
		get {
			if (s_Instance == null) s_Instance = new Purchaser();
			return s_Instance;
		}
	}

	public void Init() {
		// If we haven't set up the Unity Purchasing reference
		if (s_StoreController == null) {
			Debug.Log("stared initializing Purchasing");
			InitializePurchasing();
		}
	}

	private void InitializePurchasing() {
		// If we have already connected to Purchasing ...
		if (IsInitialized()) {
			//...we are done here.
			Debug.Log("Already initialised");
			return;
		}

		var module = StandardPurchasingModule.Instance();
		var builder = ConfigurationBuilder.Instance(module);

		Debug.Log("adding products");
		for (var i = 0; i < s_NonConsumables.Length; i++) {
			var id = s_NonConsumables[i];
			// The same ID is used on both the App Store and Google Play.
			builder.AddProduct(s_NonConsumables[i], ProductType.NonConsumable, new IDs { { s_NonConsumables[i], "AppleAppStore" }, { s_NonConsumables[i], "GooglePlay" } });
			Debug.Log("Products added!!@!");
		}

		Debug.Log("time to initialiaze");
		// Initialization is asynchronous. OnInitialized or OnInitializeFailed answers later, and
		// IsInitialized stays false until then.
		UnityPurchasing.Initialize(this, builder);
		Debug.Log("waiting responce");
	}

	public bool IsInitialized() {
		// Only say we are initialized if both the Purchasing references are set.
		return (s_StoreController != null && s_StoreExtensionProvider != null);
	}

	public void BuyNoAds() {
		var productId = s_NonConsumables[0];
		BuyProductID(productId);
	}

	/// <summary>
	/// Exceptions are logged, not rethrown. The outcome arrives later in ProcessPurchase or
	/// OnPurchaseFailed.
	/// </summary>
	private void BuyProductID(string productId) {
		// If Purchasing has been initialized ...
		try {
			if (IsInitialized()) {
				// ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
				var product = s_StoreController.products.WithID(productId);

				// If the look up found a product for this device's store and that product is ready to be sold ... 
				if (product != null && product.availableToPurchase) {
					Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
					// asynchronously.
					s_StoreController.InitiatePurchase(product);
				} else Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			} else Debug.Log("BuyProductID FAIL. Not initialized.");
		} catch (Exception e) {
			Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
		}
	}

	/// <summary>
	/// On Apple platforms restoring is asynchronous and the check waits for it. Elsewhere, receipts
	/// loaded at initialization are checked directly.
	/// </summary>
	public void RestorePurchases() {
		// If Purchasing has not yet been set up ...
		if (!IsInitialized()) {
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer) {
			Debug.Log("RestorePurchases started ...");
			// Fetch the Apple store-specific subsystem.
			var apple = s_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases.
			apple.RestoreTransactions(result => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				if (result) {
					if (HasBought(s_NonConsumables[0])) {
						Debug.Log("HAS BOUGHT NO ADS, SO REMOVING THEM");
						InGameUI.Instance.RemoveAds();
					}
				}
			});
		} else if (HasBought(s_NonConsumables[0])) {
			InGameUI.Instance.RemoveAds();
		}
	}

	/// <summary>
	/// This requires OnInitialized to have run, because Products is null before then. Null slots
	/// are skipped, so a product that was unavailable at initialization counts as not bought.
	/// </summary>
	public bool HasBought(string productID = "") {
		var doesHave = false;

		foreach (var item in Products) {
			if (item != null && item.definition.id == productID) {
				if (item.hasReceipt) {
					doesHave = true;
				}
			}
		}

		Debug.Log("Has bought the no ads iap");
		return doesHave;
	}

	/// <summary>
	/// This returns an empty string before initialization. After it, the value is the store's
	/// localized price text.
	/// </summary>
	public string ReturnNoAdsPrice() {
		if (IsInitialized()) {
			var productId = s_NonConsumables[0];
			return s_StoreController.products.WithID(productId).metadata.localizedPriceString;
		}
		return String.Empty;
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		Debug.Log("OnInitialized: PASS");
		// Overall Purchasing system, configured with products for this application.
		s_StoreController = controller;
		// There is one slot per configured product. Slots for unavailable products stay null.
		Products = new Product[controller.products.all.Length];
		for (int i = 0; i < controller.products.all.Length; i++) {
			var boughts = controller.products.all[i];
			if (boughts.availableToPurchase) {
				Products[i] = boughts;

				Debug.Log(string.Join(" - ", new[]
				{
				boughts.metadata.localizedTitle,
				boughts.metadata.localizedDescription,
				boughts.metadata.isoCurrencyCode,
				boughts.metadata.localizedPrice.ToString(),
				boughts.metadata.localizedPriceString
			}));

			}

		}
		// Store specific subsystem, for accessing device-specific store features.
		s_StoreExtensionProvider = extensions;
	}


	public void OnInitializeFailed(InitializationFailureReason error) {
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}


	/// <summary>
	/// The loop compares the purchase against s_NonConsumables at each index up to Products.Length.
	/// Complete is returned for every purchase, so none is delivered again at the next launch.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		for (var i = 0; i < Products.Length; i++) {
			if (String.Equals(args.purchasedProduct.definition.id, s_NonConsumables[i], StringComparison.Ordinal)) {
				Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
				InGameUI.Instance.RemoveAds();
			}
		}

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}


	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		if (failureReason == PurchaseFailureReason.Unknown)
			Debug.LogError("Failed to make the purchase. Reason: " + failureReason);
		else
			Debug.LogError("Failed to make the purchase. Reason: " + failureReason);

		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
}
