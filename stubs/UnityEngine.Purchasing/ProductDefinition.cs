// Stand-in for UnityEngine.Purchasing.ProductDefinition (Unity IAP): a product id and its kind.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
		}

		public string id { get; private set; }
	}
}
