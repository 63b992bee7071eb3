// Stand-in for UnityEngine.Purchasing.IExtensionProvider (Unity IAP): store extensions; the game only keeps it.
namespace UnityEngine.Purchasing
{
	public interface IExtensionProvider
	{
	}
}
