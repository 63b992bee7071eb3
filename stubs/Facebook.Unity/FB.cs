// Stand-in for Facebook.Unity.FB (Facebook SDK): starts at once and logs every call with Debug.Log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// onHideUnity is ignored here; the Facebook SDK calls it when its dialogs cover the game.
		/// </summary>
		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			Debug.Log("FB.Init");
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			Debug.Log("FB.ActivateApp");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
			Debug.Log("FB.LogAppEvent: " + logEvent + (parameters == null ? string.Empty : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
		}

		public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
		{
			Debug.Log("FB.LogPurchase: " + logPurchase + " " + currency + (parameters == null ? string.Empty : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
		}
	}
}
