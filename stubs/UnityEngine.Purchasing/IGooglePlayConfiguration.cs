// Stand-in for UnityEngine.Purchasing.IGooglePlayConfiguration (Unity IAP): the Google Play store settings.
namespace UnityEngine.Purchasing
{
	public interface IGooglePlayConfiguration
	{
		void SetPublicKey(string key);
	}
}
