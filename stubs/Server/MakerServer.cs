// Stand-in for the maker's server (sauron.valdarel.com, test.sauron.valdarel.com and the team-play host):
// answered in process, no socket. Each request is answered from what it holds and what the server stored
// (ServerStore, a file in the data folder). The app config goes out as a plain binary plist, not encrypted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ServerStandIn
{
	public static class MakerServer
	{
		const string HostName = "sauron.valdarel.com";
		const string TestHostName = "test.sauron.valdarel.com";
		const string TeamPlayHostSuffix = ".teamplay.gamestudio.example";
		const string ConfigFileName = "appconfig.plist";
		const long DayMillis = 86400000L;

		// Parameter names RequestParameters sends itself; any other name comes from the device ID list.
		static readonly HashSet<string> StandardParameters = new HashSet<string> {
			"testDevice", "contentUseHttps", "userID", "optout", "userCategory", "appInstanceID", "appID", "build",
			"store", "version", "deviceType", "osVersion", "screenWidth", "screenHeight", "deviceWidth",
			"deviceHeight", "appConfigID", "test_config_mode", "loginID", "iapCategory", "offerwallCategory",
			"adCategory", "socialCategory", "cheaterType", "primaryCurrencyLevel", "secondaryCurrencyLevel",
			"registerSNSWithToken", "unregisterSNS", "needAppConfig", "adPoint", "lastAdID", "gameDataKey",
			"dontReplaceData", "shortExpirationDate", "sendRecoveryLink" };

		static readonly object Sync = new object();
		static ServerStore store;
		static byte[] appConfig;
		static uint appConfigID;

		public static bool Serves(string url)
		{
			Uri uri;
			if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri))
				return false;
			string host = uri.Host.ToLowerInvariant();
			return host == HostName || host == TestHostName || host.EndsWith(TeamPlayHostSuffix);
		}

		// Reads what was stored in this folder (nothing for a new folder) and the app config: the file
		// appconfig.plist of the folder if there is one, else the built-in default.
		public static void Reset(string dataFolder)
		{
			lock (Sync)
			{
				store = ServerStore.Load(dataFolder);
				string file = string.IsNullOrEmpty(dataFolder) ? null : Path.Combine(dataFolder, ConfigFileName);
				appConfig = file != null && File.Exists(file) ? File.ReadAllBytes(file) : BinaryPlistWriter.Write(DefaultConfig());
				uint hash = 2166136261;
				foreach (byte b in appConfig)
					hash = unchecked((hash ^ b) * 16777619);
				appConfigID = (hash & 0x7FFFFFFF) == 0 ? 1 : hash & 0x7FFFFFFF;
			}
		}

		public static ServerResponse Handle(string url, byte[] postData, Dictionary<string, string> headers)
		{
			lock (Sync)
			{
				if (store == null)
					Reset(null);
				Uri uri = new Uri(url);
				string path = uri.AbsolutePath;
				try
				{
					if (path.StartsWith("/teamPlay/"))
						return TeamPlayServer.Handle(store, path.Substring("/teamPlay/".Length), postData);
					if (!uri.Host.EndsWith(TeamPlayHostSuffix))
					{
						switch (path)
						{
							case "/sessionControl":
								return SessionControl(postData);
							case "/inbox":
								ReadParameters(OpenRequest(postData));
								return Answer("messages", store.Inbox.OrderByDescending(message => Value(message, "messageDate"), StringComparer.Ordinal));
							case "/concreteAd":
								return ConcreteAds(ReadParameters(OpenRequest(postData)));
							case "/content":
								return Content(postData);
							case "/uploadGameData":
								return Upload(postData);
							case "/downloadGameData":
								return Download(postData);
						}
					}
					return Text(404, "Not Found");
				}
				catch (Exception e)
				{
					if (e is IOException || e is InvalidDataException || e is FormatException)
						return Text(400, "Bad Request: " + e.Message);
					Console.Out.WriteLine("[Server] " + path + ": " + e);
					return Text(500, "Internal Server Error");
				}
			}
		}

		static Dictionary<string, object> DefaultConfig()
		{
			Dictionary<string, object> adInfo = new Dictionary<string, object>();
			adInfo["firstTimeInterval"] = 60;
			adInfo["startAppTimeInterval"] = 60;
			adInfo["timeInterval"] = 60;
			Dictionary<string, object> app = new Dictionary<string, object>();
			app["ratingsPromptEnabled"] = "true";
			app["ratingsPromptFirstMessageEnabled"] = "true";
			app["adInfo"] = adInfo;
			Dictionary<string, object> config = new Dictionary<string, object>();
			config["app"] = app;
			config["adPoints"] = new Dictionary<string, object>();
			return config;
		}

		// The ads stored for the ad point asked for.
		static ServerResponse ConcreteAds(Dictionary<string, string> parameters)
		{
			string adPoint;
			List<Dictionary<string, object>> ads;
			if (!parameters.TryGetValue("adPoint", out adPoint) || !store.Ads.TryGetValue(adPoint, out ads))
				ads = new List<Dictionary<string, object>>();
			return Answer("ads", ads);
		}

		// Body: url-encoded form fields, among them bucketName and contentName. Answer: the content entry stored
		// under both (the token the client reads), else an error.
		static ServerResponse Content(byte[] postData)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string field in Encoding.UTF8.GetString(postData).Split('&'))
			{
				int equals = field.IndexOf('=');
				if (equals > 0)
					form[Uri.UnescapeDataString(field.Substring(0, equals))] = Uri.UnescapeDataString(field.Substring(equals + 1));
			}
			string bucket, content;
			form.TryGetValue("bucketName", out bucket);
			form.TryGetValue("contentName", out content);
			foreach (Dictionary<string, object> entry in store.Content)
			{
				if (Value(entry, "bucketName") == bucket && Value(entry, "contentName") == content)
					return Json(JsonSerializer.Serialize(entry));
			}
			return Json("{\"error\":\"Content not found\"}");
		}

		static string Value(Dictionary<string, object> item, string name)
		{
			object value;
			return item.TryGetValue(name, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
		}

		static ServerResponse Answer(string name, IEnumerable<Dictionary<string, object>> items)
		{
			return Json(JsonSerializer.Serialize(new Dictionary<string, object> { { name, items.ToList() } }));
		}

		// Body: i64 client time, the parameters, byte 0. Answer (not gzipped): segments [code][u32 length][body]
		// for the user id (2), app-instance id (3), app config (4), server time (5), SNS result (7), then 0.
		static ServerResponse SessionControl(byte[] postData)
		{
			WireReader request = OpenRequest(postData);
			request.ReadLong();
			Dictionary<string, string> parameters = ReadParameters(request);
			string device = DeviceKey(parameters);

			ulong userID = ParseID(parameters, "userID");
			if (userID == 0 && device != null)
				store.DeviceUsers.TryGetValue(device, out userID);
			if (userID == 0)
				userID = ++store.LastUserID;
			store.LastUserID = Math.Max(store.LastUserID, userID);

			ulong appInstanceID = ParseID(parameters, "appInstanceID");
			if (appInstanceID == 0 && device != null)
				store.DeviceAppInstances.TryGetValue(device, out appInstanceID);
			if (appInstanceID == 0)
				appInstanceID = ++store.LastAppInstanceID;
			store.LastAppInstanceID = Math.Max(store.LastAppInstanceID, appInstanceID);

			if (device != null)
			{
				store.DeviceUsers[device] = userID;
				store.DeviceAppInstances[device] = appInstanceID;
			}
			store.Save();

			WireWriter reply = new WireWriter();
			WireWriter segment = new WireWriter();
			segment.ULong(userID);
			Record(reply, 2, segment.ToArray());
			segment = new WireWriter();
			segment.ULong(appInstanceID);
			Record(reply, 3, segment.ToArray());
			if (parameters.ContainsKey("needAppConfig"))
			{
				segment = new WireWriter();
				segment.Int(appConfigID);
				segment.Bytes(appConfig);
				Record(reply, 4, segment.ToArray());
			}
			segment = new WireWriter();
			segment.Long(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			Record(reply, 5, segment.ToArray());
			if (parameters.ContainsKey("registerSNSWithToken"))
			{
				segment = new WireWriter();
				segment.UTF("success");
				Record(reply, 7, segment.ToArray());
			}
			reply.Byte(0);
			return new ServerResponse(200, reply.ToArray(), "application/octet-stream");
		}

		// Body: optional flag pairs, the parameters, i32 length, the save data. Kept under a key of its owner
		// (the login id, else the user id); the JSON answer names the key.
		static ServerResponse Upload(byte[] postData)
		{
			WireReader request = OpenRequest(postData);
			Dictionary<string, string> parameters = ReadParameters(request);
			byte[] data = request.ReadBytes(request.ReadInt());
			string owner = null;
			if (parameters.ContainsKey("loginID"))
				owner = "login:" + parameters["loginID"];
			else if (parameters.ContainsKey("userID"))
				owner = "user:" + parameters["userID"];

			string key = null;
			if (owner == null || !store.SaveKeys.TryGetValue(owner, out key))
			{
				key = NewKey();
				if (owner != null)
					store.SaveKeys[owner] = key;
			}
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			byte[] old;
			if (Flag(parameters, "dontReplaceData") && store.Saves.TryGetValue(key, out old) && !Expired(key, now) &&
				Convert.ToBase64String(old) != Convert.ToBase64String(data))
				return Json("{\"error\":\"Different game data is already stored\"}");

			store.Saves[key] = data;
			store.SaveAccessed[key] = now;
			store.SaveLifetime[key] = (Flag(parameters, "shortExpirationDate") ? 30 : 365) * DayMillis;
			store.Save();
			Console.Out.WriteLine("[Server] game data stored under key " + key);
			string link = Flag(parameters, "sendRecoveryLink") ? ",\"recoveryLink\":\"valdarel://recovery?" + key + "\"" : string.Empty;
			return Json("{\"gameDataKey\":\"" + key + "\"" + link + "}");
		}

		// Body: the gameDataKey pair and the parameters. Answer (not gzipped): one record [type][u32 length]
		// [payload], type 2 the data or type 1 an error text, then 0.
		static ServerResponse Download(byte[] postData)
		{
			Dictionary<string, string> parameters = ReadParameters(OpenRequest(postData));
			string key;
			parameters.TryGetValue("gameDataKey", out key);
			key = (key ?? string.Empty).Trim();
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			WireWriter reply = new WireWriter();
			byte[] data;
			if (!store.Saves.TryGetValue(key, out data) || Expired(key, now))
			{
				WireWriter error = new WireWriter();
				error.UTF(data == null ? "No game data stored under key " + key : "The game data of key " + key + " has expired");
				Record(reply, 1, error.ToArray());
				if (data != null)
				{
					store.Saves.Remove(key);
					store.Save();
				}
			}
			else
			{
				Record(reply, 2, data);
				store.SaveAccessed[key] = now;
				store.Save();
			}
			reply.Byte(0);
			return new ServerResponse(200, reply.ToArray(), "application/octet-stream");
		}

		static bool Expired(string key, long now)
		{
			long accessed, lifetime;
			return store.SaveAccessed.TryGetValue(key, out accessed) && store.SaveLifetime.TryGetValue(key, out lifetime) &&
				now > accessed + lifetime;
		}

		static string NewKey()
		{
			const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			string key;
			do
			{
				StringBuilder builder = new StringBuilder();
				for (int i = 0; i < 8; i++)
					builder.Append(letters[RandomNumberGenerator.GetInt32(letters.Length)]);
				key = builder.ToString();
			}
			while (store.Saves.ContainsKey(key));
			return key;
		}

		// The request: 4 header bytes (data version 5, minor version, app variation id), then a gzip stream.
		static WireReader OpenRequest(byte[] postData)
		{
			if (postData == null || postData.Length < 4 || postData[0] != 5)
				throw new InvalidDataException("not a request of the client");
			return new WireReader(Gunzip(postData, 4), 0);
		}

		internal static byte[] Gunzip(byte[] data, int start)
		{
			using (GZipStream unzip = new GZipStream(new MemoryStream(data, start, data.Length - start), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				unzip.CopyTo(output);
				return output.ToArray();
			}
		}

		internal static byte[] Gzip(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			using (GZipStream zip = new GZipStream(output, CompressionLevel.Fastest, true))
				zip.Write(data, 0, data.Length);
			return output.ToArray();
		}

		// UTF name / UTF value pairs up to an empty name.
		static Dictionary<string, string> ReadParameters(WireReader request)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			for (string name = request.ReadUTF(); name.Length > 0; name = request.ReadUTF())
				parameters[name] = request.ReadUTF();
			return parameters;
		}

		static string DeviceKey(Dictionary<string, string> parameters)
		{
			List<string> ids = new List<string>();
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				if (!StandardParameters.Contains(pair.Key))
					ids.Add(pair.Key + "=" + pair.Value);
			}
			ids.Sort(StringComparer.Ordinal);
			return ids.Count == 0 ? null : string.Join(";", ids);
		}

		static ulong ParseID(Dictionary<string, string> parameters, string name)
		{
			string text;
			ulong id;
			return parameters.TryGetValue(name, out text) && ulong.TryParse(text, out id) ? id : 0;
		}

		static bool Flag(Dictionary<string, string> parameters, string name)
		{
			string text;
			return parameters.TryGetValue(name, out text) && text == "true";
		}

		internal static void Record(WireWriter output, int type, byte[] payload)
		{
			output.Byte(type);
			output.Int(payload.Length);
			output.Bytes(payload);
		}

		static ServerResponse Json(string json)
		{
			return new ServerResponse(200, Encoding.UTF8.GetBytes(json), "application/json");
		}

		static ServerResponse Text(int status, string text)
		{
			return new ServerResponse(status, Encoding.UTF8.GetBytes(text), "text/plain");
		}
	}
}
