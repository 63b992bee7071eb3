// Stand-in for UnityEngine.Purchasing.ConfigurationBuilder (Unity IAP): collects the product definitions
// the store is started with.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Configure returns Google Play settings for any T; SetPublicKey does nothing.
	/// </summary>
	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> products = new List<ProductDefinition>();

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
		{
			products.AddRange(definitions);
			return this;
		}

		public T Configure<T>()
		{
			return (T)(object)new GooglePlayConfiguration();
		}

		class GooglePlayConfiguration : IGooglePlayConfiguration
		{
			public void SetPublicKey(string key)
			{
			}
		}
	}
}
