namespace Renratix.Config
{
	/// <summary>
	/// A purchase result known only later (a store purchase); Finish gives its outcome.
	/// </summary>
	public interface IDeferredPurchaseResult : IPurchaseResult
	{
		void Finish(DeferredPurchaseResultState state, string errorMessage = null);
	}
}
