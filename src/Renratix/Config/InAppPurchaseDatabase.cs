/*
 * Holds every configured in-app purchase, maps product IDs to items and relays store events to
 * them. The static constructor reads PublicKey from the "InAppPurchases" static config section and
 * calls IAP.init before any instance exists. The instance constructor subscribes to product-list
 * and purchase events and to Aragog.Instance.OnResume, then requests product data; Unload removes
 * all three subscriptions. Non-final completions are queued until the next product list arrives,
 * then broadcast to every item.
 */
using Renratix.Saving;
using Renratix.Util;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Renratix.Config {
	public class InAppPurchaseDatabase : ItemDatabase<InAppPurchase> {
		public static string PublicKey { get; private set; }

		static InAppPurchaseDatabase() {
			var iapConfig = StaticConfigurationFile.StaticConfig.GetChildDictionary("InAppPurchases");
			PublicKey = iapConfig.Get("PublicKey", null as string);
			IAP.init(PublicKey);
		}

		/// <summary>
		/// Filled by MakeItem while the base constructor builds the items; a field initializer runs
		/// before the base constructor, so it already exists then.
		/// </summary>
		private Dictionary<string, InAppPurchase> productIDMap = new Dictionary<string, InAppPurchase>();
		/// <summary>
		/// Null when nothing is queued.
		/// </summary>
		private List<IAPCompletionEventArgs> CompletionsToSendAfterProductListRefreshed;

		public InAppPurchaseDatabase(IEnumerable<object> list, ConfigurationFile config)
			: base(list, config) {
			IAP.ProductListReceived += HandleProductListReceived;
			IAP.PurchaseCompleted += HandlePurchaseCompleted;
			// Product data is requested again on every resume.
			Aragog.Instance.OnResume += RefreshProducts;
			RefreshProducts();
		}

		public override void Unload() {
			IAP.ProductListReceived -= HandleProductListReceived;
			IAP.PurchaseCompleted -= HandlePurchaseCompleted;
			Aragog.Instance.OnResume -= RefreshProducts;
		}

		public void RefreshProducts() {
			// Builds one definition per configured item, typed from its Consumable flag.
			List<ProductDefinition> defs = new List<ProductDefinition>();
			foreach (InAppPurchase iap in this) {
				defs.Add(new ProductDefinition(iap.ProductID, (iap.Consumable) ? ProductType.Consumable : ProductType.NonConsumable));
			}
			IAP.requestProductData(defs);
		}

		private void HandleProductListReceived(object sender, IAPProductListReceivedEventArgs e) {
			// Queued completions are flushed before the success check, so they are delivered even
			// when the list request failed.
			if (CompletionsToSendAfterProductListRefreshed != null) {
				foreach (IAPCompletionEventArgs args in CompletionsToSendAfterProductListRefreshed) {
					HandlePurchaseCompletedInternal(args);
				}
				CompletionsToSendAfterProductListRefreshed = null;
			}
			if (!e.Success) {
				Debug.LogError("Unable to retrieve in-app-purchase product list. " + e.Error);
				return;
			}
			// Every mapped ID starts out waiting; for example, with IDs {a, b} and a store list
			// {a, c}, a is loaded, c is ignored and b gets LoadProduct(null), marking it invalid.
			var iapsWaitingForProducts = new HashSet<string>(this.productIDMap.Keys);
			foreach (IAPProduct product in e.Products) {
				if (productIDMap.ContainsKey(product.ProductId)) {
					iapsWaitingForProducts.Remove(product.ProductId);
					productIDMap[product.ProductId].LoadProduct(product);
				}
			}
			foreach (string iapRequestingProduct in iapsWaitingForProducts) {
				this.productIDMap[iapRequestingProduct].LoadProduct(null);
			}
		}

		private void HandlePurchaseCompleted(object sender, IAPCompletionEventArgs e) {
			if (e.NonFinal) {
				// The purchase is not final yet,
				// so send the completion args after the product list has been refreshed.
				if (CompletionsToSendAfterProductListRefreshed == null) {
					CompletionsToSendAfterProductListRefreshed = new List<IAPCompletionEventArgs>();
				}
				CompletionsToSendAfterProductListRefreshed.Add(e);
			} else {
				HandlePurchaseCompletedInternal(e);
			}
		}

		/// <summary>
		/// Broadcast to every item; each one decides by its own pending callback and product ID.
		/// </summary>
		private void HandlePurchaseCompletedInternal(IAPCompletionEventArgs e) {
			foreach (InAppPurchase iap in this) {
				iap.ProductPurchaseComplete(e);
			}
		}

		protected override InAppPurchase MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
			if (productIDMap == null) {
				productIDMap = new Dictionary<string, InAppPurchase>();
			}
			// Registered factories are not consulted here; a constructor exception propagates to
			// ItemDatabase, which skips the entry.
			InAppPurchase iap = new InAppPurchase(dict, index);
			if (productIDMap.ContainsKey(iap.ProductID)) {
				// On a duplicate product ID the later item replaces the earlier one in the map, so
				// only it receives product data.
				Debug.LogError("Multiple in-app purchases have the same product ID " + iap.ProductID);
			}
			productIDMap[iap.ProductID] = iap;
			return iap;
		}
	}
}
