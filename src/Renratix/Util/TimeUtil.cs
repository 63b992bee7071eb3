/*
 * Tracks clock and session time for the app. On first use, the static constructor loads a saved
 * boot time and the last saved uptime from PlayerPrefs. It subscribes to pause, shutdown and
 * resume events so that each session's length is added to a persisted running total.
 * NeedAccurateTime starts NTP updates, and GotServerTime stops them once server time exists, posts
 * ServerTimeReceivedNotification and derives the device boot time. BestGuessCurrentDateTime uses
 * server time, then boot time plus uptime, then the system clock. Calendar helpers for epochs,
 * weekdays and truncation are kept beside these.
 */
using UnityEngine;
using System;
using System.Globalization;
using Renratix;
using Renratix.Common;
using Renratix.Diagnostics;

namespace Renratix.Util
{
	public static class TimeUtil
	{
		public const string ServerTimeReceivedNotification = "CSServerTimeReceivedNotification";
 
		static long launchLocalTime;
		static long lastDeviceBootTime;
		static long sessionStartTime;
		static long sessionEndTime;
		static long totalPastSessionTime;
 			
		static TimeUtil()
		{				
			launchLocalTime = TimeManager.GetElapsedRealtime();
			long.TryParse(PlayerPrefs.GetString("bootTime"), out lastDeviceBootTime);
			long lastTime;
			long.TryParse(PlayerPrefs.GetString("lastUptime"), out lastTime);
			// A current uptime smaller than the saved one means the uptime counter restarted, so
			// the boot is placed at least that saved uptime later: saved boot 1000 and saved
			// uptime 5000 against a current uptime of 200 gives an estimated boot of 6000.
			if(lastTime > launchLocalTime)
			{
				SetBootTime(lastDeviceBootTime + lastTime);
			}
			if(!long.TryParse(PlayerPrefs.GetString("totalPastSessionTime"), out totalPastSessionTime))
			{
				totalPastSessionTime = 0;
			}
			// Shutdown reuses the pause handler, so the session total is saved on exit too; the
			// direct HandleOnResume call starts timing the first session.
			Aragog.Instance.OnPause += HandleOnPause;
			Aragog.Instance.OnShutdown += HandleOnPause;
			Aragog.Instance.OnResume += HandleOnResume;
			HandleOnResume();
		}
        
		static void HandleOnPause()
		{		
			// The saved uptime lets the next launch detect a restarted counter.
			PlayerPrefs.SetString("lastUptime", TimeManager.GetElapsedRealtime().ToString());
			sessionEndTime = TimeManager.GetElapsedRealtime();
			// sessionEndTime is set first, so AppCurrentSessionTime returns the finished session
			// and the saved total includes it.
			PlayerPrefs.SetString("totalPastSessionTime", AppTotalSessionTime.ToString());
		}

		static void HandleOnResume()
		{
			// A session is added only when a pause followed its start: start 1000 and end 4000 add
			// 3000, while a first call or a resume without a pause adds nothing.
			if(sessionEndTime > sessionStartTime)
			{
				totalPastSessionTime += (sessionEndTime - sessionStartTime);
			}
			sessionStartTime = TimeManager.GetElapsedRealtime();
		}
		
		private static bool fetchingAccurateTime;
		public static void NeedAccurateTime()
		{
			// Repeated calls do nothing while a fetch is running or once server time is known.
			if(fetchingAccurateTime || HasServerTime)
				return;
		
			fetchingAccurateTime = true;
			NotificationCenter.DefaultCenter.AddObserver(GotServerTime, "CSTimeManagerTimestampChanged", null, false);
			TimeManager.Instance.StartNTPTimeUpdates();
			if(!fetchingAccurateTime) // if in the immediate callback we decide to not listen anymore we don't want to turn off the ntp
				TimeManager.Instance.StopNTPTimeUpdates();
		}
		
		static void GotServerTime(Notification note)
		{
			// Until a server time source exists, notifications are ignored and the observer stays
			// registered.
			if(HasServerTime)
			{
				fetchingAccurateTime = false;
				NotificationCenter.DefaultCenter.RemoveObserver(typeof(TimeUtil), "CSTimeManagerTimestampChanged", null);
				TimeManager.Instance.StopNTPTimeUpdates();
				NotificationCenter.DefaultCenter.PostNotification(ServerTimeReceivedNotification, null);
				// Boot time is server time minus uptime: CurrentTime 900000 with elapsed 50000
				// gives 850000, so elapsed time is treated as milliseconds.
				SetBootTime(CurrentTime - TimeManager.GetElapsedRealtime());
			}
		}
		
		public static long CurrentTime
		{
			get
			{
				return TimeManager.Instance.CurrentTimeMillis(TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime));
			}
		}
		
		public static DateTime CurrentDate
		{
			get
			{
				return ConvertMillisecondsSince1970ToDateTime(CurrentTime);
			}
		}
		
		public static bool HasServerTime
		{
			get
			{
				return TimeManager.Instance.HasServerTime();
			}
		}
		
		public static long AppRunningTime
		{
			get
			{
				return TimeManager.GetElapsedRealtime() - launchLocalTime;
			}
		}

		public static long AppCurrentSessionTime
		{
			get{
				// While paused, the frozen length of the finished session is returned; while
				// running, the live elapsed time is returned.
				if(sessionEndTime > sessionStartTime)
				{
					return sessionEndTime - sessionStartTime;
				}
				else  
				{
					return TimeManager.GetElapsedRealtime() - sessionStartTime;
				}
			}

		}

		public static long AppTotalSessionTime
		{
			get{
				return totalPastSessionTime + AppCurrentSessionTime;
			}
		}
		
		public static DateTime ConvertSecondsSince1970ToDateTime(double secondsSince1970)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return epoch.AddSeconds(secondsSince1970);
		}
		
		public static DateTime ConvertMillisecondsSince1970ToDateTime(long millisecondsSince1970)  
		{                
			// Adds TimeSpan.TicksPerMillisecond (10000) ticks per millisecond to the epoch, so
			// 1500 ms gives epoch plus 15,000,000 ticks.
			long tickValue = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks; // (1 tick = 100 nanoseconds)
			tickValue += millisecondsSince1970 * TimeSpan.TicksPerMillisecond;
			return new DateTime(tickValue, DateTimeKind.Utc);   
		}  
		
		public static double ToSecondsSince1970(this DateTime date)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Local and Unspecified dates are converted from local time first; Utc dates are used
			// unchanged.
			return (date.ToUniversalTime() - epoch).TotalSeconds;
		}
		
		/// <summary>
		/// This method gives you as close to a real time as possible
		/// if we haven't synced time from the internet then it will return the system clock + the amount
		/// that we think the clock is inaccurrate
		/// </summary>
		/// <value>
		/// The current time.
		/// </value>
		public static DateTime BestGuessCurrentDateTime
		{
			get
			{
				// Without a server time source, boot time plus uptime stands in for the current
				// time, or the system clock while no boot time is known.
				var src = TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime);
				return src != null
					? (
						ConvertMillisecondsSince1970ToDateTime(
							TimeManager.Instance.CurrentTimeMillis(src)
						)
						+ TimeOffset
					)
					: (
						(lastDeviceBootTime == 0 ? DateTime.UtcNow : ConvertMillisecondsSince1970ToDateTime(
							lastDeviceBootTime + TimeManager.GetElapsedRealtime()
						))
						+ TimeOffset
					);
			}
		}
		
		/// <summary>
		/// Defaults to TimeSpan.Zero and is applied only in BestGuessCurrentDateTime.
		/// </summary>
		public static TimeSpan TimeOffset
		{
			get;set;
		}

		private static void SetBootTime(long bootTime)
		{
			lastDeviceBootTime = bootTime;
			// PlayerPrefs writes go through the Unity main thread, since this is reached from the
			// GotServerTime notification. The uptime is saved with the boot time so the static
			// constructor's restart check compares a matching pair.
			ThreadingUtil.Instance.RunOnUnityMainThread(
				() => { 
					PlayerPrefs.SetString("lastUptime", TimeManager.GetElapsedRealtime().ToString());
					PlayerPrefs.SetString("bootTime", lastDeviceBootTime.ToString());
				}, 0);
		}

		public static long BootTime{
			get{
				return lastDeviceBootTime;
			}
		}

		public static DateTime GetNextDateOnDayOfWeek(DateTime referenceDate, DayOfWeek day)
		{
			const int daysInOneWeek = 7;
			Calendar cal = CultureInfo.InvariantCulture.Calendar;
			DayOfWeek currentDay = cal.GetDayOfWeek(referenceDate);
			int daysToChange = (int)day - (int)currentDay;
			// Adding 7 when the difference is zero or less makes the result strictly later: a
			// Wednesday (3) asking for Monday (1) gives -2 + 7, so 5 days ahead, and the same
			// weekday moves a full week.
			if(daysToChange <= 0)daysToChange += daysInOneWeek;
			return referenceDate.AddDays(daysToChange);
		}

		public static DateTime GetLastDateOnDayOfWeek(DateTime referenceDate, DayOfWeek day)
		{
			const int daysInOneWeek = 7;
			Calendar cal = CultureInfo.InvariantCulture.Calendar;
			DayOfWeek currentDay = cal.GetDayOfWeek(referenceDate);
			int daysToChange = (int)currentDay - (int)day;
			// Only a negative difference wraps, so the same weekday returns the reference itself:
			// a Monday (1) asking for Friday (5) gives -4 + 7, so 3 days back. Time of day is
			// kept.
			if(daysToChange < 0)daysToChange += daysInOneWeek;
			return referenceDate.AddDays(-daysToChange);
		}

		public static DateTime Truncate(DateTime dateTime, TimeSpan timeSpan) {
			// The zero check avoids a modulo by zero.
			if (timeSpan == TimeSpan.Zero) return dateTime;
			// Removes the remainder of ticks counted from DateTime's origin, so 10:47:30 truncated
			// by 15 minutes gives 10:45:00.
			return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
		}
	}
}
