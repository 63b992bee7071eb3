/*
 * Holds one purchase's product ID, store transaction ID, receipt and payload.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace Renratix
{
	public class IAPPurchase
	{
		public IAPPurchase( string productID, string purchaseID, string receipt, string payload )
		{
			ProductID = productID;
			PurchaseID = purchaseID;
			Receipt = receipt;
			Payload = payload;
		}

		public IAPPurchase( Product product )
		{
			ProductID = product.definition.id;
			PurchaseID = product.transactionID;
			Receipt = product.receipt;
			// Purchases built from a store product never carry a payload.
			Payload = null;
		}

		public string ProductID { get; private set; }
		public string PurchaseID { get; private set; }
		public string Receipt { get; private set; }
		public string Payload { get; private set; }

		public override string ToString()
		{
			return string.Format( "[IAPPurchase: ProductID={0}, PurchaseID={1}, Receipt={2}, Payload={3}]", ProductID, PurchaseID, Receipt, Payload );
		}
	}
}
