// Stand-in for UnityEngine.Purchasing.PurchaseProcessingResult (Unity IAP): what the listener answers to a purchase.
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Complete
	}
}
