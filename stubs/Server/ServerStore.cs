// Stand-in for the maker's server: what it stores (ids per device, saved games, team-play players and
// entries, inbox messages, house ads and content), kept as JSON in the file makerserver.json of the data
// folder so it survives a restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace ServerStandIn
{
	internal class ServerStore
	{
		const string FileName = "makerserver.json";
		static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

		public long Created;
		public ulong LastUserID = 1000;
		public ulong LastAppInstanceID = 5000;
		public ulong LastPlayerID = 9000;
		public Dictionary<string, ulong> DeviceUsers = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> DeviceAppInstances = new Dictionary<string, ulong>();
		public Dictionary<string, string> SaveKeys = new Dictionary<string, string>();
		public Dictionary<string, byte[]> Saves = new Dictionary<string, byte[]>();
		public Dictionary<string, long> SaveAccessed = new Dictionary<string, long>();
		public Dictionary<string, long> SaveLifetime = new Dictionary<string, long>();
		public Dictionary<ulong, TeamPlayer> Players = new Dictionary<ulong, TeamPlayer>();
		public List<TournamentEntry> Entries = new List<TournamentEntry>();
		// Each an object as the client reads it. A message: messageID, messageDate (yyyy-MM-dd), title,
		// messageText, optionally appAction, buttonTitle, messageHeight, evaluator, bucketName, contentName,
		// bundleName. An ad (listed by ad point): adID, optionally evaluator, bucketName, contentName,
		// bundleName. A content entry: bucketName, contentName, contentURL, optionally contentVersion,
		// contentCRC, contentSize.
		public List<Dictionary<string, object>> Inbox = new List<Dictionary<string, object>>();
		public Dictionary<string, List<Dictionary<string, object>>> Ads = new Dictionary<string, List<Dictionary<string, object>>>();
		public List<Dictionary<string, object>> Content = new List<Dictionary<string, object>>();

		[System.Text.Json.Serialization.JsonIgnore]
		public string File;

		public static ServerStore Load(string folder)
		{
			ServerStore store = null;
			string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FileName);
			if (file != null && System.IO.File.Exists(file))
			{
				try
				{
					store = JsonSerializer.Deserialize<ServerStore>(System.IO.File.ReadAllText(file), Options);
				}
				catch (Exception e)
				{
					Console.Out.WriteLine("[Server] cannot read " + file + ": " + e.Message);
				}
			}
			if (store == null)
			{
				store = new ServerStore();
				store.Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				store.Inbox.Add(new Dictionary<string, object> { { "messageID", 1 },
					{ "messageDate", DateTimeOffset.FromUnixTimeMilliseconds(store.Created).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
					{ "title", "Welcome" }, { "messageText", "Welcome! News and offers will show up here." } });
			}
			store.File = file;
			return store;
		}

		public void Save()
		{
			if (File == null)
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(File));
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(this, Options));
		}
	}
}
