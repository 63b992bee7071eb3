namespace Renratix.Config
{
	/// <summary>
	/// How a deferred purchase ended.
	/// </summary>
	public enum DeferredPurchaseResultState
	{
		Success,
		Failure,
		Cancel,
	}
}
