using Renratix.Util;

namespace Renratix.Network {
	/// <summary>
	/// Names of notifications that may be posted from other threads.
	/// </summary>
	public static class ThreadLocalNotificationCenterKeys {
		public static readonly string CSServerTimeReceivedNotification = TimeUtil.ServerTimeReceivedNotification;
	}
}
