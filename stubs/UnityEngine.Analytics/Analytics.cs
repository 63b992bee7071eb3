// Stand-in for UnityEngine.Analytics.Analytics (Unity Analytics): logs every call with Debug.Log.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	/// <summary>
	/// Sends nothing, and returns void where Unity's methods return an AnalyticsResult.
	/// </summary>
	public static class Analytics
	{
		public static void SetUserId(string userId)
		{
			Debug.Log("Analytics.SetUserId: " + userId);
		}

		public static void Transaction(string productId, decimal amount, string currency)
		{
			Debug.Log("Analytics.Transaction: " + productId + " " + amount + " " + currency);
		}

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Debug.Log("Analytics.CustomEvent: " + customEventName + (eventData == null ? string.Empty : " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value))));
		}
	}
}
