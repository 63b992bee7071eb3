// Stand-in for UnityEngine.Purchasing.ProductMetadata (Unity IAP): the store's listing of a product.
namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		internal ProductMetadata(string priceString, string title, string description, string currencyCode, decimal price)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			localizedPrice = price;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}
}
