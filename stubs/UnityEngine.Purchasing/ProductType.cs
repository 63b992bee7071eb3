// Stand-in for UnityEngine.Purchasing.ProductType (Unity IAP): the kinds of product the game sells.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}
}
