/*
 * Process-wide holder of the parameters added to every server request, created by its static
 * constructor. It restores the user ID and app config ID from a small checksummed file and updates
 * them from session control responses. GetParametersForServer fills a dictionary for a request
 * type, with custom parameters applied last; WriteParametersToStream writes that dictionary as
 * name and value strings. Cheat flags, some set by the currency level checks, become the
 * cheaterType parameter on Connection requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Renratix.Saving;
using Renratix.Util;

namespace Renratix.Sauron
{
	public class RequestParameters
	{
		private const string savedInfoFile = "RequestParameters.csd";
		
		/// <summary>
		/// The PlayerPrefs key that makes requests go to the test host; the same key Sauron.HostName reads.
		/// </summary>
		public const string UseTestServerKey = Sauron.TestHostKey;
		
		private const int dataVersion1 = 1;
		
		/// <summary>
		/// Runs once, before Instance is first read; the constructor stores itself in Instance.
		/// </summary>
		static RequestParameters()
		{
			new RequestParameters();
		}
		
		private RequestParameters()
		{
			// Assigning here lets ResetData replace the singleton just by constructing a new
			// object.
			Instance = this;
			LoadInfoFromFile();
			NotificationCenter.DefaultCenter.AddObserver(ServerResponse, "SessionControlResponseNotification");
		}
		
		private ulong _userID;
		public ulong UserID
		{
			get { return _userID; }
			// The user ID is mirrored into EvaluatorVariables as "UserID", so the restores in
			// LoadInfoFromFile update it as well.
			private set
			{
				_userID = value;
				EvaluatorVariables.Instance["UserID"] = value;
			}
		}
		
		public long AppConfigID { get; private set; }
		
		public string UserCategory { get; set; }
		
		public UserSizeCategory IAPCategory { get; set; }
		
		public UserSizeCategory OfferwallCategory { get; set; }
		
		public UserSizeCategory AdCategory { get; set; }
		
		public UserSizeCategory SocialCategory { get; set; }
		
		public string CheaterType { get; set; }
		
		public bool IapFraud { get; set; }
		
		public bool LargeCurrencyIncrease { get; set; }
		
		public bool AppHacked { get; set; }
		
		public bool Cheated { get; set; }
		
		/// <summary>
		/// Null until the first UpdatePrimaryValue call; it is sent only once set.
		/// </summary>
		private int? PrimaryCurrencyLevel;
		
		private int? SecondaryCurrencyLevel;
		
		public static RequestParameters Instance { get; private set; }
		
		private Dictionary<string, string> customParams;
		/// <summary>
		/// The first dictionary given is kept by reference, not copied; later calls merge into it,
		/// overwriting equal keys.
		/// </summary>
		public void SetParameters(Dictionary<string, string> parameters)
		{
			if (customParams == null) {
				customParams = parameters;
			} else if (parameters != null) {
				foreach (String key in parameters.Keys) {
					customParams[key] = parameters[key];
				}
			}
		}
		
		public void SetParameter(String key, String value){
			if (customParams == null) {
				customParams = new Dictionary<string, string>();
			}
			customParams[key] = value;
		}
		
		/// <summary>
		/// Returns without adding anything when the app name is null. Common fields come first,
		/// then AppInstance fields, then request-type fields; custom parameters go last and
		/// override any key set before them.
		/// </summary>
		public void GetParametersForServer(RequestType requestType, Dictionary<string, string> parameters, AppInstanceManager manager)
		{
			if (manager.AppVariation.AppName == null)
			{
				Log.TagW("RequestParameters", "AppVariation not initialized before trying to add parameters. Not adding any parameters for server.");
				return;
			}
			
			if (TestDevice.IsTestDevice()) {
				parameters["testDevice"] = "true";
			}
			
			parameters["contentUseHttps"] = "true";
			
			if (UserID != 0)
			{
				parameters["userID"] = UserID.ToString();
			}
			
			// GetCachedDeviceUID blocks until a device UID has been cached, so building parameters
			// can wait here.
			parameters["optout"] = DeviceUID.GetCachedDeviceUID().OptedOut.ToString().ToLower();
			if (!string.IsNullOrEmpty(UserCategory))
			{
				parameters["userCategory"] = UserCategory;
			}
			
			if (manager.GetCurrentAppInstanceID() != 0)
			{
				parameters["appInstanceID"] = manager.GetCurrentAppInstanceID().ToString();
			}
			
			parameters["appID"] = manager.AppVariation.AppName;
			parameters["build"] = manager.AppVariation.Build;
			parameters["store"] = manager.AppVariation.Store.GetStoreName();
			
			SetParameters(parameters, manager.GetCurrentAppInstance());
			
			if (AppConfigID != 0)
			{
				parameters["appConfigID"] = AppConfigID.ToString();
			}
			
			if (manager.TestConfigMode)
			{
				parameters["test_config_mode"] = "true";
			}
				
			// Without a user ID, a game data transfer identifies the player as "provider:id" from
			// the current save.
			if ((UserID == 0) && (requestType == RequestType.GameDataTransfer))
			{
				AbstractSaveManager saveManager = AbstractSaveManager.AbstractInstance;
				ISaveGameBase saveGameBase = saveManager.CurrentSaveGameBase;
				if ((saveGameBase != null) && !string.IsNullOrEmpty(saveGameBase.Identity.ID))
				{
					parameters["loginID"] = saveGameBase.Identity.Provider + ":" + saveGameBase.Identity.ID;
				}
			}
			else if (requestType == RequestType.Connection)
			{
				// Each entry comes from a "name:value" string; entries with empty values are
				// skipped and may overwrite keys set above.
				foreach (KeyValuePair<string, string> nameValue in DeviceUID.GetAllDeviceIDs())
				{
					if (!string.IsNullOrEmpty(nameValue.Value))
						parameters[nameValue.Key] = nameValue.Value;
				}
				
				AbstractSaveManager saveManager = AbstractSaveManager.AbstractInstance;
				if (saveManager != null)
				{
					ISaveGameBase saveGameBase = saveManager.CurrentSaveGameBase;
					if ((saveGameBase != null) && !string.IsNullOrEmpty(saveGameBase.Identity.ID))
					{
						parameters["loginID"] = saveGameBase.Identity.Provider + ":" + saveGameBase.Identity.ID;
					}
				}
				
				if (IAPCategory != UserSizeCategory.None)
				{
					parameters["iapCategory"] = IAPCategory.ToString().ToLower();
				}
				
				if (OfferwallCategory != UserSizeCategory.None)
				{
					parameters["offerwallCategory"] = OfferwallCategory.ToString().ToLower();
				}
				
				if (AdCategory != UserSizeCategory.None)
				{
					parameters["adCategory"] = AdCategory.ToString().ToLower();
				}
				
				if (SocialCategory != UserSizeCategory.None)
				{
					parameters["socialCategory"] = SocialCategory.ToString().ToLower();
				}
				
				// A failed texture preload also triggers this and is reported as appHacked.
				if (IapFraud || LargeCurrencyIncrease || AppHacked || Cheated || !TexturePreloader.TexturePreloadSuccess)
				{
					parameters["cheaterType"] = GetCheatTypes();
				}
				
				if (PrimaryCurrencyLevel.HasValue)
				{
					parameters["primaryCurrencyLevel"] = PrimaryCurrencyLevel.Value.ToString();
				}
				
				if (SecondaryCurrencyLevel.HasValue)
				{
					parameters["secondaryCurrencyLevel"] = SecondaryCurrencyLevel.Value.ToString();
				}

				PushManager.AddSNSTokenParameters(parameters);

				parameters["needAppConfig"] = "true";
			}

			// Custom parameters overwrite earlier keys; a custom "build" entry replaces the build
			// from AppVariation.
			if (customParams != null) {
				foreach (String key in customParams.Keys){
					parameters[key] = customParams[key];
				}
			}
		}
		/// <summary>
		/// Joins the set flags in a fixed order; IapFraud and Cheated alone give
		/// "iapFraud,cheated".
		/// </summary>
		private string GetCheatTypes()
		{
			List<string> cheatTypes = new List<string>();
			if (IapFraud)
			{
				cheatTypes.Add("iapFraud");
			}
			
			if (LargeCurrencyIncrease)
			{
				cheatTypes.Add("largeCurrencyIncrease");
			}
			
			if (AppHacked || !TexturePreloader.TexturePreloadSuccess)
			{
				cheatTypes.Add("appHacked");
			}
			
			if (Cheated)
			{
				cheatTypes.Add("cheated");
			}
			
			return string.Join(",", cheatTypes.ToArray());
		}
		
		/// <summary>
		/// Writes each name and then its value as UTF strings; an empty string written as a name
		/// ends the list.
		/// </summary>
		public void WriteParametersToStream(ExtendedDataOutputStream output, RequestType requestType)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			GetParametersForServer(requestType, parameters, Sauron.Instance.GetAppInstanceManager());
			
			foreach (string name in parameters.Keys)
			{
				string val = parameters[name];
				output.WriteUTF(name);
				output.WriteUTF(val);
			}
			output.WriteUTF(string.Empty); //this is the terminator
		}
		
		/// <summary>
		/// Nonzero user and config IDs are taken one by one even from partial responses, but the
		/// file is written only when all three IDs are nonzero.
		/// </summary>
		public void ServerResponse(Notification note)
		{
			var userInfo = note.UserInfo;
			ulong userID = userInfo.Get("UserIDKey", (ulong)0);
			ulong appInstanceID = userInfo.Get("AppInstanceIDKey", (ulong)0);
			AppConfig config = userInfo.Get<AppConfig>("AppConfigKey", null);
			long configID = (config == null) ? 0 : config.appConfigID;
			
			if (configID != 0)
			{
				AppConfigID = configID;
			}
			
			if (userID != 0)
			{
				UserID = userID;
			}
			
			if ((userID == 0) || (appInstanceID == 0) || (configID == 0))
			{
				//this will happen if the session control connection timed out
				return;
			}
			
			SaveInfoToFile();
		}
		
		private void SaveInfoToFile()
		{
			// Layout: int version, ulong user ID, app config ID written as unsigned int, long
			// checksum from Check.
			MemoryStream stream = new MemoryStream(4 +   // int        dataVersion
					  8 +  // ulong      userID
					  4 +  // long       appConfigID
					  8);  // long       checksum
			ExtendedDataOutputStream output = new ExtendedDataOutputStream(stream);
			
			//int        dataVersion
			output.WriteInt(dataVersion1);
			
			try
			{
				//ulong      userID
				output.WriteUnsignedLong(UserID);
				//long       appConfigID
				output.WriteUnsignedInt(AppConfigID);
				
				output.WriteLong(Check(UserID, AppConfigID));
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
			if (!File.Exists(fullFileName)) {
				return;
			}
			byte[] bytes = File.ReadAllBytes(fullFileName);
			if (bytes == null) {
				return;
			}
			
			try
			{
				ExtendedDataInputStream input = new ExtendedDataInputStream(new MemoryStream(bytes));
				// Check version
				int version = input.ReadInt();
				if (version == dataVersion1)
				{
					ulong userID = input.ReadUnsignedLong();
					long appConfigID = input.ReadUnsignedInt();
					
					long checksum = input.ReadLong();
					// A mismatch clears both IDs and deletes the file, so the next start begins
					// with no stored IDs.
					if (checksum != Check(userID, appConfigID))
					{
						UserID = 0;
						AppConfigID = 0;
						Sauron.Instance.LogError("checksum failed for RequestParameters");
						File.Delete(fullFileName);
						return;
					}
					
					UserID = (userID > 0)? userID : 0;
					AppConfigID = (appConfigID > 0)? appConfigID : 0;
				}
				else
				{
					// An unknown version is only logged; the IDs stay 0 and the file is kept.
					Sauron.Instance.LogError("Invalid RequestParameters data version: " + version);
				}
			}
			catch (Exception e)
			{
				// Any read error deletes the file, ignoring a failed delete, and clears both IDs.
				Log.TagE("RequestParameters", "Unable to read info from file", e);
				try {
					File.Delete(fullFileName);
				} catch (Exception){}
				UserID = 0;
				AppConfigID = 0;
			}
		}
		
		//reset all values for debugging purposes (server test cases)
		public void ResetData()
		{
			// The file is deleted first so the new object's LoadInfoFromFile finds nothing. The
			// old object stops receiving responses, and custom parameters, flags and currency
			// levels are not carried over.
			string fullFileName = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);
			File.Delete(fullFileName);
			
			NotificationCenter.DefaultCenter.RemoveObserver(this);
			new RequestParameters();
		}
		
		/// <summary>
		/// Zero values add nothing; user 100 and config 25 give 100/23 = 4 plus 25%11 = 3, so 7.
		/// </summary>
		private long Check(ulong userID, long appConfigID)
		{
			return (long)(userID != 0 ? userID / 23 : 0) +
					(appConfigID != 0 ? appConfigID % 11 : 0);
		}
		
		/// <summary>
		/// Copies seven AppInstance fields as strings, replacing keys of the same name.
		/// </summary>
		public void SetParameters(Dictionary<string, string> parameters, AppInstance appInstance)
		{
			parameters["version"] = appInstance.VersionName;
			parameters["deviceType"] = appInstance.DeviceType;
			parameters["osVersion"] = appInstance.OsVersionName;
			parameters["screenWidth"] = appInstance.ScreenWidth.ToString();
			parameters["screenHeight"] = appInstance.ScreenHeight.ToString();
			parameters["deviceWidth"] = appInstance.DeviceWidth.ToString();
			parameters["deviceHeight"] = appInstance.DeviceHeight.ToString();
		}
		
		/// <summary>
		/// Once a level is known, a nonzero delta must turn it into amount; from 100, delta 20 with
		/// amount 130 sets AppHacked. The first call never flags, and the flag is not cleared here.
		/// </summary>
		public void UpdatePrimaryValue(int delta, int amount)
		{			
			if (PrimaryCurrencyLevel != null && delta != 0)
			{
				var predictedPrimaryLevel = PrimaryCurrencyLevel + delta;
				
				if (predictedPrimaryLevel != amount || predictedPrimaryLevel == null)
				{
					AppHacked = true;
				}
			}
				
			PrimaryCurrencyLevel = amount;
		}
		
		/// <summary>
		/// Same check as UpdatePrimaryValue, applied to the secondary currency level.
		/// </summary>
		public void UpdateSecondaryValue(int delta, int amount)
		{
			if (SecondaryCurrencyLevel != null && delta != 0)
			{
				var predictedSecondaryLevel = SecondaryCurrencyLevel + delta;
				
				if (predictedSecondaryLevel != amount || predictedSecondaryLevel == null)
				{
					AppHacked = true;
				}
			}
				
			SecondaryCurrencyLevel = amount;
		}
	}
}
