// Stand-in for the Google Analytics v4 Unity plugin: a MonoBehaviour that sets the instance in Awake and
// logs every call with Debug.Log.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public static GoogleAnalyticsV4 instance;

	/// <summary>
	/// Nothing in this stub reads bundleVersion or enableAdId; the plugin passes them to its
	/// tracker.
	/// </summary>
	public string bundleVersion;
	public bool enableAdId;

	void Awake()
	{
		instance = this;
	}

	public void StartSession()
	{
		Debug.Log("GoogleAnalyticsV4.StartSession");
	}

	public void StopSession()
	{
		Debug.Log("GoogleAnalyticsV4.StopSession");
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("GoogleAnalyticsV4.LogEvent: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
	}

	public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
	{
		Debug.Log("GoogleAnalyticsV4.LogItem: " + transID + " " + name + " " + sku + " " + category + " " + price + " x" + quantity + " " + currencyCode);
	}

	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
	{
		Debug.Log("GoogleAnalyticsV4.LogTransaction: " + transID + " " + affiliation + " " + revenue + " " + tax + " " + shipping + " " + currencyCode);
	}
}
