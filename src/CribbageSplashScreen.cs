/*
 * Reports an analytics event when the splash screen component starts.
 */
using UnityEngine;

public class CribbageSplashScreen : MonoBehaviour {
	void Start () {
		AnalyticsEvents.SplashScreenShown();
	}
}
