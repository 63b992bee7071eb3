/*
 * Tracks the one-time purchase that removes ads and keeps a persisted flag in step with the IAP
 * store. A static constructor starts the store with a public key read from configuration and
 * creates the single instance. That instance's constructor loads the saved state and subscribes to
 * the resume, purchase and product-list events. Results are sent to listeners as
 * NotificationCenter notifications named by the constants.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;
using Renratix;
using Renratix.Util;
using Renratix.Ui;
using Renratix.Config;

public class InAppPurchases {
	public const string InAppPurchaseInitializedNotification = "InAppPurchaseInitialized";
	public const string AdsRemovedNotification = "InAppPurchaseAdsRemoved";
	public const string AdsNotRemovedNotification = "InAppPurchaseAdsNotRemoved";
	/// <summary>
	/// Key in the notification dictionary under which PurchaseRemoveAds passes its failure
	/// arguments.
	/// </summary>
	public const string CompletionArgsKey = "args";

	PurchaseInfo purchases;

	public static List<ProductDefinition> InitialPurchases = new List<ProductDefinition>() {
		new ProductDefinition("aces_cribbage_remove_ads", ProductType.NonConsumable),
	};

	/// <summary>
	/// Replaced by the first returned product ID when a product list arrives.
	/// </summary>
	string removeAdsProductID = "aces_cribbage_remove_ads";

	static InAppPurchases instance;

	/// <summary>
	/// Runs once, before Instance is first read, so the store is initialized and the instance
	/// exists by then.
	/// </summary>
	static InAppPurchases() {
		var iapConfig = StaticConfigurationFile.StaticConfig.GetChildDictionary("InAppPurchases");
		string publicKey = iapConfig.Get("PublicKey", default(string));
		IAP.init(publicKey);
		instance = new InAppPurchases();
	}

	public InAppPurchases() {
		// Starts with ads not removed when nothing was saved.
		purchases = PersistentData.LoadPurchaseInfo() ?? new PurchaseInfo();

		// Product data is requested again on each resume.
		Aragog.Instance.OnResume += RefreshProducts;
		IAP.PurchaseCompleted += PurchaseCompleted;
		IAP.ProductListReceived += ProductsRetrieved;
	}

	public static InAppPurchases Instance {
		get {
			return instance;
		}
	}

	public void RefreshProducts () {
		IAP.requestProductData(new List<ProductDefinition>() {
			new ProductDefinition("aces_cribbage_remove_ads", ProductType.NonConsumable),
		});
	}

	private void PurchaseCompleted (object sender, IAPCompletionEventArgs e) {
		if (e.Success) {
			purchases.AdsRemoved = true;
			PersistentData.SavePurchaseInfo(purchases);

			NotificationCenter.DefaultCenter.PostNotification(AdsRemovedNotification, typeof(InAppPurchases));
		} else {
			Debug.LogError("Error with purchase: " + e.Error);
			NotificationCenter.DefaultCenter.PostNotification(AdsNotRemovedNotification, typeof(InAppPurchases));
		}
	}

	private void ProductsRetrieved (object sender, IAPProductListReceivedEventArgs e) {
		if (e.Success && e.Products.Count > 0) {
			Debug.Log("Products retrieved: " + e.Products.Count);
			// Only the first returned product is used.
			removeAdsProductID = e.Products[0].ProductId;
		}
		else {
			Debug.Log("No products retrieved.");
		}
		// Posted whether or not products came back, so listeners stop waiting in both cases.
		NotificationCenter.DefaultCenter.PostNotification(InAppPurchaseInitializedNotification, typeof(InAppPurchases));

		// An unconsumed purchase of the product sets the flag even when no purchase callback
		// arrived in this session.
		if (removeAdsProductID != null && IAP.UnconsumedPurchases.ContainsKey(removeAdsProductID)) {
			purchases.AdsRemoved = true;
			PersistentData.SavePurchaseInfo(purchases);

			NotificationCenter.DefaultCenter.PostNotification(AdsRemovedNotification, typeof(InAppPurchases), null);
		}
	}

	public bool CanRemoveAds {
		get {
			if (purchases == null) {
				Debug.LogError("CanRemoveAds is being accessed before purchases are initialized! removeAdsProductID: " + (removeAdsProductID ?? "uninitialized"));
			}
			// True only when a product ID is known, the state is loaded and ads are still shown.
			return removeAdsProductID != null && purchases != null && !purchases.AdsRemoved;
		}
	}

	public void PurchaseRemoveAds () {
		if (CanRemoveAds) {
			IAP.purchaseNonconsumableProduct(removeAdsProductID);
		} else {
			// Instead of calling the store, sends listeners failed completion arguments under
			// CompletionArgsKey.
			NotificationCenter.DefaultCenter.PostNotification(AdsNotRemovedNotification, typeof(InAppPurchases), new Dictionary<string, object>() {
				{ CompletionArgsKey, new IAPCompletionEventArgs(false, "Ad removal is not available", false)},
			});
		}
	}

	public void RestorePurchases () {
		// Skipped once ads are already removed.
		if (CanRemoveAds) {
			IAP.restoreCompletedTransactions();
		}
	}

	public bool AdsRemoved {
		get {
			return purchases.AdsRemoved;
		}
	}
}
