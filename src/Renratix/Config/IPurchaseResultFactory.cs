namespace Renratix.Config
{
	/// <summary>
	/// Makes the purchase results StoreItem.Purchase hands out, so a game can show its own.
	/// </summary>
	public interface IPurchaseResultFactory
	{
		IPurchaseResult CreateSuccessPurchaseResult();

		IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source);

		IPurchaseResult CreateInvalidPurchaseResult();

		IDeferredPurchaseResult CreateDeferredPurchaseResult();
	}
}
