// Stand-in for UnityEngine.PlayerPrefs: int and string settings kept in the file playerprefs.txt in the
// data folder, written on Save and on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.txt";
		static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
		static string s_File;

		// Called by the host: forget what is held and read the file of this folder, if any.
		internal static void Load(string folder)
		{
			lock (s_Values)
			{
				s_Values.Clear();
				s_File = string.IsNullOrEmpty(folder) ? null : Path.Combine(Path.GetFullPath(folder), FileName);
				if (s_File == null || !File.Exists(s_File))
					return;
				foreach (string line in File.ReadAllLines(s_File, Encoding.UTF8))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3)
						continue;
					string key = Unescape(parts[1]);
					string text = Unescape(parts[2]);
					int number;
					if (parts[0] == "i" && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
						s_Values[key] = number;
					else if (parts[0] == "s")
						s_Values[key] = text;
				}
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (s_Values)
			{
				object value;
				if (s_Values.TryGetValue(key, out value) && value is int)
					return (int)value;
				return defaultValue;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (s_Values)
			{
				object value;
				if (s_Values.TryGetValue(key, out value) && value is string)
					return (string)value;
				return defaultValue;
			}
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		static void Set(string key, object value)
		{
			lock (s_Values)
			{
				s_Values[key] = value;
				// Every change is written to the file at once. Unity, by default, writes
				// preferences to disk only on Save or when the application quits.
				Save();
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_Values)
			{
				if (s_Values.Remove(key))
					Save();
			}
		}

		public static void DeleteAll()
		{
			lock (s_Values)
			{
				s_Values.Clear();
				Save();
			}
		}

		public static void Save()
		{
			lock (s_Values)
			{
				if (s_File == null)
					return;
				StringBuilder text = new StringBuilder();
				foreach (KeyValuePair<string, object> pair in s_Values)
				{
					text.Append(pair.Value is int ? "i" : "s").Append('\t').Append(Escape(pair.Key)).Append('\t');
					text.Append(Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
				}
				Directory.CreateDirectory(Path.GetDirectoryName(s_File));
				File.WriteAllText(s_File, text.ToString(), new UTF8Encoding(false));
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder result = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char next = s[++i];
					c = next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next;
				}
				result.Append(c);
			}
			return result.ToString();
		}
	}
}
