namespace Renratix.Config
{
	/// <summary>
	/// Whether the store knows the product of an in-app purchase.
	/// </summary>
	public enum InAppPurchaseValidity
	{
		Valid,
		InvalidProduct,
	}
}
