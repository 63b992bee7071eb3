// Stand-in for the Enhance ads SDK: logs every call; an interstitial "closes" at once, calling the
// complete callback.
using System;
using UnityEngine;

public static class Enhance
{
	static Action<string, string, string> onComplete;

	public static void InitializeEnhance()
	{
		Debug.Log("Enhance.InitializeEnhance");
	}

	public static void SetOnCompleteCallback(Action<string, string, string> callback)
	{
		onComplete = callback;
	}

	public static void SetOnFailedToShowCallback(Action<string, string, string> callback)
	{
	}

	public static void ShowInterstitialAd(string placement)
	{
		Debug.Log("Enhance.ShowInterstitialAd: " + placement);
		if (onComplete != null)
		{
			onComplete(placement, string.Empty, string.Empty);
		}
	}
}
