// Stand-in for UnityEngine.Purchasing.UnityPurchasing (Unity IAP): starts a local store that lists the
// products it was given; a purchase fails as unpaid unless a test marked the product bought
// (Host.MarkProductBought).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		static HashSet<string> boughtProducts = new HashSet<string>();
		static int transactions;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StoreController controller = new StoreController(listener);
			foreach (ProductDefinition definition in builder.products)
			{
				controller.products.Add(definition);
			}
			// Answers at once, before Initialize returns, and never through OnInitializeFailed;
			// the real store answers later and can fail.
			listener.OnInitialized(controller, controller);
		}

		internal static void MarkBought(string productId)
		{
			lock (boughtProducts)
			{
				boughtProducts.Add(productId);
			}
		}

		internal static void ResetStore()
		{
			lock (boughtProducts)
			{
				boughtProducts.Clear();
				transactions = 0;
			}
		}

		class StoreController : IStoreController, IExtensionProvider
		{
			IStoreListener listener;
			ProductCollection productCollection = new ProductCollection();

			public StoreController(IStoreListener listener)
			{
				this.listener = listener;
			}

			public ProductCollection products
			{
				get { return productCollection; }
			}

			public void FetchAdditionalProducts(HashSet<ProductDefinition> definitions, Action successCallback, Action<InitializationFailureReason> failCallback)
			{
				foreach (ProductDefinition definition in definitions)
				{
					productCollection.Add(definition);
				}
				// Always succeeds at once; the failure callback is never called.
				successCallback();
			}

			public void InitiatePurchase(string productId)
			{
				Product product = productCollection.WithID(productId);
				if (product == null)
				{
					listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				string transactionID = null;
				lock (boughtProducts)
				{
					if (boughtProducts.Contains(productId))
					{
						transactionID = "test-transaction-" + (++transactions);
					}
				}
				if (transactionID == null)
				{
					Debug.Log("Store: purchase of " + productId + " declined (not paid)");
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = transactionID;
				product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + transactionID + "\",\"Payload\":\"\"}";
				// The result ProcessPurchase returns is ignored here.
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			// Added for IAP.consumePurchase: the purchase is used up, so the product holds no receipt any more.
			public void ConfirmPendingPurchase(Product product)
			{
				Debug.Log("Store: purchase of " + product.definition.id + " confirmed");
				product.transactionID = null;
				product.receipt = null;
			}
		}
	}
}
