/*
 * Writes each event and purchase to the Unity console instead of sending it anywhere, and always
 * reports Running.
 */
using UnityEngine;

namespace Renratix.Analytics
{
    public class NullAnalytics : IAnalytics
    {
        public void LogEvent(EventParameters parameters)
        {
            // Concatenating the dictionary prints its type name, not its keys and values.
            Debug.Log("Null Analytics Event: " + parameters.EventName + " (" + parameters.Parameters + ")");
        }

        public void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            Debug.Log("Null Analytics IAP: {Product: " + product.ProductId + "; Purchase: " + purchase.PurchaseID + ")");
        }

        public AnalyticsState GetState()
        {
            return AnalyticsState.Running;
        }
    }
}
