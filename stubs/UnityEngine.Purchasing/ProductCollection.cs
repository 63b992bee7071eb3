// Stand-in for UnityEngine.Purchasing.ProductCollection (Unity IAP): the products the store lists.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		List<Product> products = new List<Product>();

		public Product[] all
		{
			get { return products.ToArray(); }
		}

		public Product WithID(string id)
		{
			foreach (Product product in products)
			{
				if (product.definition.id == id)
				{
					return product;
				}
			}
			return null;
		}

		internal void Add(ProductDefinition definition)
		{
			if (WithID(definition.id) == null)
			{
				// Every product lists at a fixed $0.99 USD, titled by its id.
				products.Add(new Product(definition, new ProductMetadata("$0.99", definition.id, definition.id, "USD", 0.99m)));
			}
		}
	}
}
