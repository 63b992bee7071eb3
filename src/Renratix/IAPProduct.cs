/*
 * Snapshots a Unity Purchasing product's id and localized metadata as plain strings for the game's
 * own product lists.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Renratix
{
	public class IAPProduct
	{
		public IAPProduct( Product product )
		{
			ProductId = product.definition.id;

			var metadata = product.metadata;
			Title = metadata.localizedTitle;
			// The invariant culture keeps a price such as 0.99 as "0.99" on every device locale,
			// so ParsedPrice can read it back.
			Price = metadata.localizedPrice.ToString( CultureInfo.InvariantCulture );
			// The store's own localized text, meant for display. It is not used by ParsedPrice or
			// ToString.
			FormattedPrice = metadata.localizedPriceString;
			Description = metadata.localizedDescription;
			CurrencyCode = metadata.isoCurrencyCode;

		}

		public string ProductId { get; private set; }
		public string Title { get; private set; }
		public string Price { get; private set; }
		public string FormattedPrice { get; private set; }
		public string Description { get; private set; }
		public string CurrencyCode { get; private set; }

		public decimal ParsedPrice
		{
			get
			{
				decimal price;
				// If the text does not parse, TryParse leaves the out value at 0, so the property
				// returns 0.
				decimal.TryParse( Price, NumberStyles.Any, CultureInfo.InvariantCulture, out price );
				return price;
			}
		}

		public override string ToString()
		{
			return string.Format( "[IAPProduct[: productId: {0}, title: {1}, price: {2}, description: {3}, priceCurrencyCode: {4}]", ProductId, Title, Price, Description, CurrencyCode );
		}
	}
}
