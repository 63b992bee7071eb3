// Stand-in for the Android side of the maker's Java bridge (com.valdarel.unityjavabridge.*): answers as a
// plain device. A test device only if Host.IsTestDevice; one device id made once and kept in the data
// folder; no push token (the registration is logged); the ratings prompt is declined (the answer comes back
// a frame later, the way the Java side answers: UnitySendMessage to the "Aragog" object's NativeCallback);
// an empty install referrer, consumed by the first call; no launch link; scheduled local notifications are
// kept (as their JSON) until cancelled; a native dialog stays open until the host presses one of its buttons
// (answered the same way). Every other call answers the type's default.
using System;
using System.IO;

namespace UnityEngine
{
	internal static class AndroidDevice
	{
		const string Bridge = "com.valdarel.unityjavabridge.";
		const string DeviceIDFile = "android_device_id";
		static readonly object idLock = new object();
		static string deviceID;
		static bool referrerConsumed;
		static readonly System.Collections.Generic.List<string> pendingNotifications = new System.Collections.Generic.List<string>();
		// The open native dialogs, the last shown on top: title, text, buttons and the callback's name.
		static readonly System.Collections.Generic.List<object[]> openDialogs = new System.Collections.Generic.List<object[]>();

		internal static object Answer(string className, string method, object[] args)
		{
			switch (className + "." + method)
			{
			case Bridge + "TestDeviceHelper.isTestDevice":
				return Host.IsTestDevice;
			case Bridge + "DeviceUIDHelper.getPersistentID":
			case Bridge + "DeviceUID.getID":
				return DeviceID();
			case Bridge + "DeviceUIDHelper.getAllIDs":
				return new string[] { "androidID:" + DeviceID() };
			case Bridge + "DeviceUIDHelper.getCachedDeviceUID":
			case Bridge + "DeviceUIDHelper.getCacheDeviceUIDNow":
				return new AndroidJavaObject(Bridge + "DeviceUID");
			case Bridge + "GcmBridge.getInstance":
				return new AndroidJavaObject(Bridge + "GcmBridge");
			case Bridge + "GcmBridge.register":
				Debug.Log("GcmBridge.register: sender " + args[1] + ", pushes " + ((bool)args[0] ? "on" : "off") + ", no token");
				return null;
			case Bridge + "InstallSourceBroadcastReceiver.consumeAndReturnReferrer":
				// Consumed: only the first call gets it.
				string referrer = referrerConsumed ? null : string.Empty;
				referrerConsumed = true;
				return referrer;
			case Bridge + "LocalNotification.getPendingNotifications":
				return "[" + string.Join(",", pendingNotifications) + "]";
			case Bridge + "LocalNotification.scheduleNotification":
			case Bridge + "LocalNotification.presentNow":
			case Bridge + "LocalNotification.cancel":
				Debug.Log("LocalNotification." + method + ": " + args[0]);
				if (method == "scheduleNotification")
					pendingNotifications.Add((string)args[0]);
				else if (method == "cancel")
					pendingNotifications.Remove((string)args[0]);
				return null;
			case Bridge + "LocalNotification.cancelAll":
				Debug.Log("LocalNotification.cancelAll: " + pendingNotifications.Count + " cancelled");
				pendingNotifications.Clear();
				return null;
			case Bridge + "NativeDialog.show":
				Debug.Log("NativeDialog: " + DialogText(args));
				openDialogs.Add(args);
				return null;
			case Bridge + "RatingsPrompt.showRatingsPrompt":
				Debug.Log("RatingsPrompt: shown, declined");
				Reply("{\"message\": \"" + args[1] + "\", \"userData\": {\"thoughts\": \"skipped\", \"rate\": \"No\"}}");
				return null;
			}
			return null;
		}

		// The Java side's answer, a frame later: UnitySendMessage to the "Aragog" object's NativeCallback.
		static void Reply(string json)
		{
			Host.NextFrame(delegate
			{
				GameObject aragog = GameObject.Find("Aragog");
				if (aragog != null)
				{
					aragog.SendMessage("NativeCallback", json);
				}
			});
		}

		static string DialogText(object[] dialog)
		{
			return dialog[0] + " / " + dialog[1] + " [" + string.Join(", ", (string[])dialog[2]) + "]";
		}

		internal static string[] OpenDialogs()
		{
			return openDialogs.ConvertAll(DialogText).ToArray();
		}

		// Closes the topmost open dialog with a button of that label and answers its callback with the
		// button's index; false if no open dialog has it.
		internal static bool PressDialogButton(string label)
		{
			for (int i = openDialogs.Count - 1; i >= 0; i--)
			{
				int button = Array.IndexOf((string[])openDialogs[i][2], label);
				if (button >= 0)
				{
					Reply("{\"message\": \"" + openDialogs[i][3] + "\", \"userData\": {\"button\": " + button + "}}");
					openDialogs.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		static string DeviceID()
		{
			lock (idLock)
			{
				if (deviceID == null)
				{
					string folder = Application.persistentDataPath;
					string path = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, DeviceIDFile);
					if (path != null && File.Exists(path))
					{
						deviceID = File.ReadAllText(path).Trim();
					}
					if (string.IsNullOrEmpty(deviceID))
					{
						deviceID = Guid.NewGuid().ToString("N").Substring(0, 16);
						if (path != null)
						{
							Directory.CreateDirectory(folder);
							File.WriteAllText(path, deviceID);
						}
					}
				}
				return deviceID;
			}
		}

		internal static void ResetDevice()
		{
			lock (idLock)
			{
				deviceID = null;
				referrerConsumed = false;
				pendingNotifications.Clear();
				openDialogs.Clear();
			}
		}
	}
}
