// Stand-in for UnityEngine.Purchasing.Product (Unity IAP): a listed product; a transaction id and receipt
// only after a purchase went through.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }

		// Added for IAP.restoreCompletedTransactions: true once a purchase of it went through.
		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}
}
