/*
 * Sends analytics to Unity Analytics. The constructor sets the user ID as "userID:" plus the
 * request user ID when that ID is nonzero, and otherwise as "androidID:" plus the device's Android
 * ID. LogEvent forwards only events whose Target flags include Unity, formatting their parameters
 * by NumericID, and transactions pass the product's parsed price and currency code. GetState
 * always reports Running.
 */
using System;
using UnityEngine.Analytics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Renratix.Analytics
{
    public class UnityAnalyticsAdapter : IAnalytics
    {
        public UnityAnalyticsAdapter()
        {
            if (Sauron.RequestParameters.Instance.UserID != 0)
            {
                UnityEngine.Analytics.Analytics.SetUserId("userID:" + Sauron.RequestParameters.Instance.UserID);
            }
            else
            {
                UnityEngine.Analytics.Analytics.SetUserId("androidID:" + Sauron.DeviceUID.GetAndroidID());
            }
        }

        public void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            UnityEngine.Analytics.Analytics.Transaction(purchase.ProductID, product.ParsedPrice, product.CurrencyCode);
        }

        public void LogEvent(EventParameters parameters)
        {
            if ((parameters.Target & AnalyticsTarget.Unity) == AnalyticsTarget.Unity)
            {
                UnityEngine.Analytics.Analytics.CustomEvent(parameters.EventName, parameters.GetFormattedParameters((e => e.NumericID)));
            }
        }

        public AnalyticsState GetState()
        {
            return AnalyticsState.Running;
        }
    }

}
