namespace Renratix.Saving
{
	/// <summary>
	/// Outcome of redeeming a promo code.
	/// </summary>
	public enum PromoCodeResult
	{
		Success,
		Error,
		AlreadyRedeemedLocally,
		AlreadyRedeemedRemote,
		Unavailable,
		InvalidCode,
		Inactive,
		Expired,
	}
}
