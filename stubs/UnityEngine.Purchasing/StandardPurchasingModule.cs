// Stand-in for UnityEngine.Purchasing.StandardPurchasingModule (Unity IAP): the one store module.
namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule
	{
		static StandardPurchasingModule instance = new StandardPurchasingModule();

		StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}
}
