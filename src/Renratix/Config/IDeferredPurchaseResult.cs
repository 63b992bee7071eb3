namespace Renratix.Config {
	/// <summary>
	/// A purchase result that is known only later (an in-app purchase): Finish gives it its state.
	/// </summary>
	public interface IDeferredPurchaseResult : IPurchaseResult {
		void Finish(DeferredPurchaseResultState state, string errorMessage = null);
	}
}
