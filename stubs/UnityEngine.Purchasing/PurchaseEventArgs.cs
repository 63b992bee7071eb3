// Stand-in for UnityEngine.Purchasing.PurchaseEventArgs (Unity IAP): the product a purchase went through for.
namespace UnityEngine.Purchasing
{
	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
