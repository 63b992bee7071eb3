/*
 * Bridges local notifications to an Android Java class through Unity's AndroidJavaClass, which the
 * static constructor creates once on first use of any static member. Each public member forwards
 * to an Internal counterpart. Schedule, cancel, present and clear set pendingNotificationsDirty,
 * so SaveIfDirty asks the Java side to save only after a change, and only on pause or shutdown.
 * Delivered notifications are taken from Java at most one per CheckForReceivedNotifications call
 * and kept in a static list. When JavaClass is null, each Java call is replaced by a warning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renratix.Util
{
	public class LocalNotificationManager
	{
		/// <summary>
		/// When true, ScheduleLocalNotification writes each scheduled notification to the Unity
		/// log.
		/// </summary>
		public static bool LogNotifications = false;
#region Fields
		/// <summary>
		/// SaveIfDirty resets this only after it has called savePendingNotifications; a save
		/// skipped because JavaClass is null leaves it set.
		/// </summary>
		private static bool pendingNotificationsDirty = false;
		/// <summary>
		/// Stays null if constructing the Java class threw; every use checks for that first.
		/// </summary>
		private static AndroidJavaClass JavaClass;
		
		/// <summary>
		/// Received notifications in arrival order; only ClearLocalNotifications empties it, so
		/// reads keep returning earlier ones.
		/// </summary>
		private static List<LocalNotification> receivedLocalNotifications = new List<LocalNotification>();
#endregion
#region Properties
		public static int LocalNotificationCount
		{
			get
			{
				return InternalLocalNotificationCount;
			}
		}
		public static LocalNotification[] ReceivedLocalNotifications
		{
			get
			{
				return InternalReceivedLocalNotifications;
			}
		}
		public static LocalNotification[] ScheduledLocalNotifications
		{
			get { return InternalScheduledLocalNotifications; }
		}
#endregion
#region Methods
		public static void CancelAllLocalNotifications()
		{
			InternalCancelAllLocalNotifications();
		}
		public static void CancelLocalNotification(LocalNotification notification)
		{
			InternalCancelLocalNotification(notification);
		}
		public static void ClearLocalNotifications()
		{
			InternalClearLocalNotifications();
		}
		/// <summary>
		/// Unlike the count and array properties, this does not poll Java first; an index outside
		/// the list makes List throw ArgumentOutOfRangeException.
		/// </summary>
		public static LocalNotification GetLocalNotification(int index)
		{
			return InternalGetLocalNotification(index);
		}
		public static void PresentLocalNotificationNow(LocalNotification notification)
		{
			InternalPresentLocalNotificationNow(notification);
		}
		public static void ScheduleLocalNotification(LocalNotification notification)
		{
			InternalScheduleLocalNotification(notification);
			
			if (LogNotifications) Debug.Log("Scheduled " + notification);
		}
		
		/// <summary>
		/// Called from the pause and shutdown hooks registered in the static constructor, so
		/// changes reach Java's storage only at those points.
		/// </summary>
		private static void SaveIfDirty()
		{
			if (pendingNotificationsDirty)
			{
				if (JavaClass == null)
				{
					Debug.LogWarning("JavaClass is null - unable to save pending notifications");
					return;
				}
				JavaClass.CallStatic("savePendingNotifications");
				pendingNotificationsDirty = false;
			}
		}
		static LocalNotificationManager()
		{
			// Load the Java class - lazy initialization to make sure we don't do anything unless the user uses our notification system.
			var className = "com.valdarel.unityjavabridge.LocalNotification";
			try
			{
				JavaClass = new AndroidJavaClass(className);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			if (JavaClass != null)
			{
				// Save pending notifications when we pause or exit, and check for received ones when we resume.
				Aragog.Instance.RunOnPause(SaveIfDirty, int.MaxValue);
				Aragog.Instance.RunOnShutdown(SaveIfDirty, int.MaxValue);
				
				Aragog.Instance.OnResume += HandleOnResume;
				// Polls once right away so a notification already waiting is collected without
				// waiting for the first resume event.
				HandleOnResume();
			}
			else
			{
				Debug.LogError("Unable to create AndroidJavaClass " + className);
			}
		}
		
		static void HandleOnResume()
		{
			CheckForReceivedNotifications();
		}
		
		static void CheckForReceivedNotifications()
		{
			if (JavaClass == null)
			{
				Debug.LogWarning("JavaClass is null - unable to check for received local notification");
				return;
			}
			// A null result counts as nothing pending; each call takes one notification, so three
			// waiting ones need three checks to collect.
			string jsonString = JavaClass.CallStatic<string>("popDeliveredNotification");
			if (jsonString != null)
			{
				// Text that does not parse is logged and dropped, so that notification is not
				// received later.
				JSONObject jsonObject = JSONObject.Parse(jsonString);
				if (jsonObject != null)
				{
					receivedLocalNotifications.Add(new LocalNotification(jsonObject.ToDictionary(), true));
				}
				else
				{
					Debug.LogWarning("Unable to parse received local notification: " + jsonString);
				}
			}
		}
		
#region Cross-Platform Methods
		private static int InternalLocalNotificationCount
		{
			get
			{
				// Polling before counting means the count can grow by one between two reads with
				// no other call in between.
				CheckForReceivedNotifications();
				return receivedLocalNotifications.Count;
			}
		}
		private static LocalNotification[] InternalReceivedLocalNotifications
		{
			get
			{
				CheckForReceivedNotifications();
				return receivedLocalNotifications.ToArray();
			}
		}
		private static LocalNotification[] InternalScheduledLocalNotifications
		{
			get
			{
				if (JavaClass == null)
				{
					Debug.LogWarning("JavaClass is null - not returning scheduled local notifications");
					return null;
				}
				string jsonString = JavaClass.CallStatic<string>("getPendingNotifications");
				
				JSONArray jsonArray = null;
				// A NullReferenceException while parsing is reported and turned into an empty
				// array, so callers never get it as an exception.
				try
				{
					jsonArray = JSONArray.Parse(jsonString);
				}
				catch(System.NullReferenceException)
				{
					Debug.LogException(new System.Exception("NullReferenceException while parsing array: " + jsonString));
					
					return new LocalNotification[0];
				}
				
				List<LocalNotification> scheduledNotifications = new List<LocalNotification>();
				if (jsonArray != null)
				{
					foreach (JSONValue json in jsonArray)
					{
						Dictionary<string, object> dictionary = json.ToObject() as Dictionary<string, object>;
						if (dictionary != null)
						{
							LocalNotification notification = new LocalNotification(dictionary, true);
							// Only notifications still in the future are returned: one whose
							// FireDate equals or precedes the local DateTime.Now is left out, even
							// if Java still lists it.
							if (notification.FireDate > DateTime.Now)
							{
								scheduledNotifications.Add(notification);
							}
						}
					}
				}
				return scheduledNotifications.ToArray();
			}
		}
		private static void InternalCancelAllLocalNotifications()
		{
			// Cancel notifications that are scheduled in the future.
			if (JavaClass != null)
			{
				JavaClass.CallStatic("cancelAll");
			}
			else
			{
				Debug.LogWarning("JavaClass is null - not canceling all local notifications");
			}
			
			// Marked dirty even when the Java call was skipped, so the next pause or shutdown
			// tries to save again.
			pendingNotificationsDirty = true;
		}
		private static void InternalCancelLocalNotification(LocalNotification notification)
		{
			if (JavaClass != null)
			{
				JavaClass.CallStatic("cancel", notification.ToJSON());
			}
			else
			{
				Debug.LogWarning("JavaClass is null - not canceling local notification");
			}
			
			pendingNotificationsDirty = true;
		}
		private static void InternalClearLocalNotifications()
		{
			// Only the managed list is emptied; nothing is sent to Java here, yet the save on the
			// next pause or shutdown is still requested.
			receivedLocalNotifications.Clear();
			pendingNotificationsDirty = true;
		}
		private static LocalNotification InternalGetLocalNotification(int index)
		{
			return receivedLocalNotifications[index];
		}
		private static void InternalPresentLocalNotificationNow(LocalNotification notification)
		{
			if (JavaClass != null)
			{
				JavaClass.CallStatic("presentNow", notification.ToJSON());
			}
			else
			{
				Debug.LogWarning("JavaClass is null - not presenting local notification");
			}
			
			// MakeReadOnly runs whether or not the Java call happened.
			notification.MakeReadOnly();
			pendingNotificationsDirty = true;
		}
		private static void InternalScheduleLocalNotification(LocalNotification notification)
		{
			if (JavaClass != null)
			{
				JavaClass.CallStatic("scheduleNotification", notification.ToJSON());
			}
			else
			{
				Debug.LogWarning("JavaClass is null - not scheduling local notification");
			}
			
			notification.MakeReadOnly();
			pendingNotificationsDirty = true;
		}
#endregion

#endregion
	}
}
