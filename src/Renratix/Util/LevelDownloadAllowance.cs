namespace Renratix.Util {
	/// <summary>
	/// When a level may be downloaded.
	/// </summary>
	public enum LevelDownloadAllowance {
		Always,
		WifiOnly,
	}
}
