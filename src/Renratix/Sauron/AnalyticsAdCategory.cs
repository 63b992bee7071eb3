namespace Renratix.Sauron
{
	/// <summary>
	/// The kind of ad an ad point shows; its name is the analytics label.
	/// </summary>
	public enum AnalyticsAdCategory
	{
		Banner,
		Interstitial,
		Incentivized,
		Promotional
	}
}
