/*
 * Keeps the app instance that describes this install and run, restores a saved copy of it at
 * startup and saves it again after a complete session control response. The constructor takes the
 * live instance from the lifecycle handler, lets LoadInfoFromFile swap in the saved copy when the
 * two match apart from the ID, then listens for session control responses. ServerResponse fills in
 * an instance ID the server assigns and writes the file only when the user, instance and config
 * IDs are all nonzero. The file holds an int version, the serialized instance and a long checksum
 * from AppInstance.Check.
 */
using System;
using System.IO;
using Renratix.Util;

namespace Renratix.Sauron
{
	public class AppInstanceManager
	{
		private AppInstance currentAppInstance;
		public bool TestConfigMode;
		
		private const string savedInfoFile = "appInstanceManager.csd";
		
		/// <summary>
		/// LoadInfoFromFile accepts only this version; any other version is logged and the live
		/// instance is kept unchanged.
		/// </summary>
		private const int dataVersion1 = 1;
		public AppInstanceManager(string appID, string buildType, AppStore storeType, short appVariationID, LifecycleHandler lifecycleHandler)
		{
			AppVariation = new AppVariation(appID, buildType, storeType, appVariationID);
			
			// This must come before LoadInfoFromFile, which compares the saved instance with this
			// one and resets this one's ID when the file is bad.
			currentAppInstance = lifecycleHandler.GetCurrentAppInstance();
			LoadInfoFromFile();
			
			NotificationCenter.DefaultCenter.AddObserver(ServerResponse, "SessionControlResponseNotification");
		}
		
		public AppVariation AppVariation { get; private set; }
		
		public ulong GetCurrentAppInstanceID()
		{
			return currentAppInstance.GetAppInstanceID();
		}
		
		public AppInstance GetCurrentAppInstance()
		{
			return currentAppInstance;
		}
		
		
		public void ServerResponse(Notification note)
		{
			var userInfo = note.UserInfo;
			ulong userID = userInfo.Get("UserIDKey", (ulong)0);
			ulong appInstanceID = userInfo.Get("AppInstanceIDKey", (ulong)0);
			AppConfig config = userInfo.Get<AppConfig>("AppConfigKey", null);
			long configID = (config == null) ? 0 : config.appConfigID;
			
			// A server ID is taken only when none was restored, so an ID loaded from file wins
			// over the one in the response.
			if (currentAppInstance.GetAppInstanceID() == 0)
			{
				currentAppInstance.SetAppInstanceID(appInstanceID);
			}
			
			// A response missing any of the three IDs still may set the instance ID above, but
			// nothing is written to disk.
			if ((userID == 0) || (appInstanceID == 0) || (configID == 0))
			{
				//this will happen if the session control connection timed out
				return;
			}
			
			SaveInfoToFile();
		}
		
		private void SaveInfoToFile()
		{
			MemoryStream stream = new MemoryStream(8 +   // int        dataVersion
					 16);  // long       checksum
			ExtendedDataOutputStream output = new ExtendedDataOutputStream(stream);
			
			//int        dataVersion
			output.WriteInt(dataVersion1);
			
			try
			{
				currentAppInstance.Write(output, true);
				
				output.WriteLong(Check(currentAppInstance));
				output.Flush();
				
				SaveUtil.WriteAllBytes(Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile), stream.ToArray());
			}
			catch (Exception e)
			{
				Sauron.Instance.LogError("Error while saving AppInstanceManager: " + e);
			}
		}
		
		private void LoadInfoFromFile()
		{
			string fullFileName = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);
			if (!File.Exists(fullFileName))
			{
				return;
			}
			byte[] bytes = File.ReadAllBytes(fullFileName);
			if (bytes == null)
			{
				return;
			}
			
			try
			{
				ExtendedDataInputStream input = new ExtendedDataInputStream(new MemoryStream(bytes));
				//int        dataVersion
				int dataVersion = input.ReadInt();
				if (dataVersion == dataVersion1)
				{
					//AppInstance currentAppInstance
					AppInstance ai = new AppInstance();
					ai.Read(input);
					
					long checksum = input.ReadLong();
					// On a checksum mismatch the saved copy is dropped and the live instance
					// stays, with its ID cleared to 0.
					if (checksum != Check(ai))
					{
						currentAppInstance.SetAppInstanceID(0);
						Sauron.Instance.LogError("checksum failed for AppInstanceManager: checksum failed for AppInstanceManager");
						return;
					}
					
					// If the saved copy differs from the live one in anything but the ID, the live
					// one is kept, so its saved ID is not reused.
					if (ai.EqualsExceptForAppInstanceID(currentAppInstance) == false)
					{
						return;
					}
					
					// Adopting the saved copy is how a previously assigned instance ID survives a
					// restart.
					currentAppInstance = ai;
				}
				else
				{
					Sauron.Instance.LogError("Invalid AppInstanceManager data version: " + dataVersion);
				}
			}
			catch (Exception e)
			{
				Log.TagE("AppInstanceManager", "Unable to read info from file", e);
				// Any read failure leaves the live instance in place with no ID.
				currentAppInstance.SetAppInstanceID(0);
			}
		}
		
		private static long Check(AppInstance currentValues)
		{
			return currentValues.Check();
		}
	}
}
