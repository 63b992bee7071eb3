namespace Renratix.Sauron
{
	/// <summary>
	/// Why an ad network did not load an ad.
	/// </summary>
	public enum AdLoadFailureType
	{
		AdditionalFail,
		MiscFail,
		NotFilled
	}
}
