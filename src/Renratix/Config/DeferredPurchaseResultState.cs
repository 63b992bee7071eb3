namespace Renratix.Config {
	public enum DeferredPurchaseResultState {
		Success,
		Cancel,
		Failure
	}
}
