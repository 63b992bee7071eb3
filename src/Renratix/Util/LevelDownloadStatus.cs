/*
 * States of a level download, from not started to its outcome.
 */
namespace Renratix.Util {
	public enum LevelDownloadStatus {
		NotStarted,
		NotDownloading,
		Downloading,
		Success,
		Failed,
		Canceled,
	}
}
