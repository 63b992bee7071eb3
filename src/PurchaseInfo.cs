/*
 * Serializable record of whether ad removal was bought; InAppPurchases saves it through
 * PersistentData.
 */
using System;

[Serializable]
public class PurchaseInfo {
	public bool AdsRemoved;

	internal PurchaseInfo() {}
}
