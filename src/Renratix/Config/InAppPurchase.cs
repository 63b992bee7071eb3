/*
 * Represents one configured store product: it reads its product ID, an optional price override and
 * a consumable flag from a config dictionary, then takes store product data through LoadProduct.
 * Purchase stores a single pending callback and asks IAP to buy, or replays an unconsumed purchase
 * instead. Completion events reach ProductPurchaseComplete, which moves them to the Unity main
 * thread. They are then delivered to the pending callback or, when none is pending, posted as a
 * restored-purchase notification. Only one purchase per item can be pending at a time.
 */
using Renratix.Saving;
using Renratix.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Renratix.Config {
	public class InAppPurchase : Item {
		// Notification name for product data becoming available.
		public const string ProductLoadedNotification = "InAppPurchaseProductLoaded";
		// Notification name for when an in-app-purchase is restored outside of any purchased block.
		public const string PurchaseRestoredNotification = "InAppPurchaseRestored";
		// Key for the KeyValuePair containing the purchase callback args within the purchease restored notification args.
		public const string PurchaseCompletionArgsKey = "args";

		/// <summary>
		/// A non-empty config price wins; otherwise the store's formatted price is used once a
		/// product is loaded, else the config value (null or empty) is returned.
		/// </summary>
		public string Price {
			get {
				if (string.IsNullOrEmpty(tackleboxPrice) && Product != null) {
					return Product.FormattedPrice;
				}
				return tackleboxPrice;
			}
		}
		public string ProductID { get; private set; }
		public bool Consumable { get; private set; }
		/// <summary>
		/// Valid only means store product data has been loaded; LoadProduct(null) turns it back to
		/// invalid.
		/// </summary>
		public InAppPurchaseValidity Validity { get { return (Product == null) ? InAppPurchaseValidity.InvalidProduct : InAppPurchaseValidity.Valid; } }

		public IAPProduct Product { get; private set; }
		/// <summary>
		/// The IAP.UnconsumedPurchases lookup by product ID happens only once the product is valid.
		/// </summary>
		public IAPPurchase UnconsumedPurchase { get { return (Validity == InAppPurchaseValidity.Valid) ? IAP.UnconsumedPurchases.Get(ProductID, null) : null; } }

		private string tackleboxPrice;
		/// <summary>
		/// Non-null while a purchase started by Purchase is waiting; OnPurchaseComplete clears it
		/// so the next purchase can start.
		/// </summary>
		private Action<IAPCompletionEventArgs> PurchasedCallback;

		public InAppPurchase(Dictionary<string, object> dict, int sortOrder)
			: base(dict, sortOrder) {
			// The generic "productID" takes priority, and "productID-Android" is used only when it
			// is missing or empty.
			this.ProductID = dict.Get("productID", null as string);
			if (string.IsNullOrEmpty(ProductID)) {
				ProductID = dict.Get("productID-Android", null as string);
			}
			this.tackleboxPrice = dict.Get("price", null as string);
			if (string.IsNullOrEmpty(ProductID)) {
				// ItemDatabase catches this, logs a warning and skips the entry.
				throw new ArgumentException("IAP Product has no generic or platform Product ID");
			} else {
				// Consumable defaults to true when the key is absent.
				this.Consumable = dict.Get("consumable", true);
			}
		}

		public void LoadProduct(IAPProduct p) {
			Product = p;
			if (p != null) {
				// The notification is posted before Name and Description are replaced with the
				// store's title and description.
				NotificationCenter.DefaultCenter.PostNotification(ProductLoadedNotification, this);
				Name = p.Title;
				Description = p.Description;
			}
		}

		/// <summary>
		/// Returns false and does nothing while another purchase is pending; otherwise returns true
		/// once a purchase is requested or replayed.
		/// </summary>
		public bool Purchase(Action<IAPCompletionEventArgs> onComplete) {
			if (PurchasedCallback == null) {
				PurchasedCallback = onComplete;
				if (Consumable) {
					// Check Tacklebox, maybe we actually have an unconsumed purchase.
					IAPPurchase existingPurchase = UnconsumedPurchase;
					if (existingPurchase != null) {
						// We have an unconsumed purchase, so stop and properly return from the purchase callbcak as if the purchase succeeded.
						ThreadingUtil.Instance.RunLater(() =>
						ProductPurchaseComplete(new IAPCompletionEventArgs(existingPurchase.ProductID, existingPurchase.PurchaseID, existingPurchase.Receipt, existingPurchase.Payload)), 0.1f);
						return true;
					} else {
						IAP.purchaseConsumableProduct(ProductID);
					}
				} else {
					IAP.purchaseNonconsumableProduct(ProductID);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The database calls this for every item on every completion, so all filtering happens in
		/// OnPurchaseComplete.
		/// </summary>
		public void ProductPurchaseComplete(IAPCompletionEventArgs e) {
			if (ThreadingUtil.Instance.IsMainThread) {
				OnPurchaseComplete(e);
			} else {
				ThreadingUtil.Instance.RunOnUnityMainThread(() =>
					OnPurchaseComplete(e), 0f);
			}
		}

		public void ConsumePurchase() {
			IAP.consumePurchase(UnconsumedPurchase);
		}

		private void OnPurchaseComplete(IAPCompletionEventArgs e) {
			if (PurchasedCallback != null) {
				// Failures are forwarded without checking the product ID.
				if (!e.Success) {
					PurchasedCallback(e);
				} else if (Validity == InAppPurchaseValidity.Valid && ProductID.Equals(e.Purchase.ProductID)) {
					try {
						PurchasedCallback(e);
					} catch (Exception ex) {
						// An exception from the callback is logged with this item's name instead
						// of propagating, so the callback below is still cleared.
						Debug.LogException(new Exception("Error completing purchase of " + Name + ".", ex));
					}
				}
				// Cleared after any event that reaches this branch.
				PurchasedCallback = null;
			} else if (e.Success && Validity == InAppPurchaseValidity.Valid && ProductID.Equals(e.Purchase.ProductID)) {
				NotificationCenter.DefaultCenter.PostNotification(PurchaseRestoredNotification, this,
					new Dictionary<string, object> { { PurchaseCompletionArgsKey, e } });
			}
		}
	}
}
