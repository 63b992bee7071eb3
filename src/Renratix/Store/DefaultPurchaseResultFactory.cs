/*
 * Creates one result type per purchase outcome. Failure and invalid both yield a plain
 * PurchaseResultFailure, and the currency type, shortage and source arguments are not used.
 */
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Store
{
	public class DefaultPurchaseResultFactory : IPurchaseResultFactory
	{
		public DefaultPurchaseResultFactory()
		{
		}
		
		public virtual IPurchaseResult CreateSuccessPurchaseResult()
		{
			return new PurchaseResultSuccess();
		}

		public virtual IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source)
		{
			return new PurchaseResultFailure();
		}

		public virtual IPurchaseResult CreateInvalidPurchaseResult()
		{
			return new PurchaseResultFailure();
		}

		public virtual IDeferredPurchaseResult CreateDeferredPurchaseResult()
		{
			return new PurchaseResultDeferred();
		}
	}
}
