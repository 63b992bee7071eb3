// Stand-in for UnityEngine.Purchasing.IStoreController (Unity IAP): the started store.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
		// Added for IAP.consumePurchase.
		void ConfirmPendingPurchase(Product product);
	}
}
