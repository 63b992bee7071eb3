namespace Renratix.Config {
	/// <summary>
	/// Makes the results StoreItem.Purchase gives back.
	/// </summary>
	public interface IPurchaseResultFactory {
		IPurchaseResult CreateSuccessPurchaseResult();
		IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source);
		IPurchaseResult CreateInvalidPurchaseResult();
		IDeferredPurchaseResult CreateDeferredPurchaseResult();
	}
}
