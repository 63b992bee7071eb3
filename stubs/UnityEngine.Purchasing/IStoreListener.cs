// Stand-in for UnityEngine.Purchasing.IStoreListener (Unity IAP): what the game answers the store with.
namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		void OnPurchaseFailed(Product item, PurchaseFailureReason r);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
	}
}
