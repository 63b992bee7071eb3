/*
 * Holds the process-wide analytics backend behind a lock and routes the static logging calls to
 * it. Until a backend is assigned, the getter creates a FastStartAnalytics placeholder that
 * buffers calls. Assigning a real backend replays that buffer through the new instance and then
 * posts the initialized notification. Once a backend other than the placeholder is set, later
 * assignments are ignored.
 */
namespace Renratix.Analytics
{
    public class AnalyticsManager
    {
        public const string AnalyticsManagerInitializedNotification = "AnalyticsInitialized";
        private static object AnalyticsLock = new object();

        private static IAnalytics Instance;
        private static FastStartAnalytics FastStartAnalytics;

        public static IAnalytics AnalyticsInstance
        {
            get
            {
                lock (AnalyticsLock)
                {
                    if (Instance == null)
                    {
                        FastStartAnalytics = new FastStartAnalytics();
                        Instance = FastStartAnalytics;
                    }
                    return Instance;
                }
            }

            set
            {
                lock (AnalyticsLock)
                {
                    // Only the first real backend takes effect; a second assignment returns at
                    // once, with no replay and no notification.
                    if (Instance != null && !(Instance is FastStartAnalytics))
                    {
                        return;
                    }
                    Instance = value;
                    if (FastStartAnalytics != null)
                    {
                        // The replay runs after Instance is swapped because buffered calls go back
                        // through AnalyticsManager.LogEvent and LogTransaction. They reach the new
                        // backend rather than being buffered again, and the lock is re-entered on
                        // the same thread.
                        FastStartAnalytics.ResendQueuedEvent();
                        FastStartAnalytics = null;
                    }

                    Renratix.Util.NotificationCenter.DefaultCenter.PostNotification(AnalyticsManagerInitializedNotification, typeof(AnalyticsManager));
                }
            }
        }

        public static void LogEvent(EventParameters parameters)
        {
            AnalyticsInstance.LogEvent(parameters);
        }

        public static void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            AnalyticsInstance.LogTransaction(purchase, product);
        }

        public static AnalyticsState GetState()
        {
            // Reads the field directly rather than through the getter, so asking for state never
            // creates the placeholder.
            if (Instance == null)
            {
                return AnalyticsState.Uninitialized;
            }
            return Instance.GetState();
        }
    }
}
