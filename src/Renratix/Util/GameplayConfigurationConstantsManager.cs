using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Renratix.Util {
	/// <summary>
	/// Holds the design-time gameplay constants (time and reachability overrides, design console
	/// value overrides) and keeps them in numbered save slots in the data folder. The slot in
	/// PlayerPrefs under EnabledSaveSlotKey is loaded at launch and saved to on change.
	/// </summary>
	public static class GameplayConfigurationConstantsManager {
		public interface IConstants {
			DateTime Now { get; }
			bool UseLocalTime { get; }
			NetworkReachability? OverrideReachability { get; }
			IConstants ResetToDefaults();
			IConstants LoadFromInstance(IConstants loadedInstance);
		}

		public const string EnabledSaveSlotKey = "GameplayConfigurationConstantsSaveSlot";
		public const int MaxSaveFiles = 5;

		public static IConstants Instance { get; private set; }

		public static T Initialize<T>(int saveSlot) where T : IConstants, new() {
			Instance = new T();
			if (saveSlot >= 0 && GetSaveFileExists(saveSlot)) {
				LoadFile(saveSlot);
			}
			return (T)Instance;
		}

		public static void ResetToDefaults() {
			Instance = Instance.ResetToDefaults();
			int saveSlot = PlayerPrefs.GetInt(EnabledSaveSlotKey, -1);
			if (saveSlot >= 0) {
				SaveFile(saveSlot);
			}
		}

		static string GetSaveFilePath(int slot) {
			return Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot + ".dat");
		}

		public static bool GetSaveFileExists(int slot) {
			return File.Exists(GetSaveFilePath(slot));
		}

		public static DateTime GetSaveFileModificationTime(int slot) {
			return File.GetLastWriteTime(GetSaveFilePath(slot));
		}

		public static bool SaveFile(int slot) {
			try {
				using (FileStream stream = File.Create(GetSaveFilePath(slot))) {
					new BinaryFormatter().Serialize(stream, Instance);
				}
				return true;
			} catch (Exception e) {
				Log.W("Cannot save gameplay constants to slot {0}: {1}", slot, e.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns null when the slot was loaded, else the error.
		/// </summary>
		public static string LoadFile(int slot) {
			try {
				IConstants loaded;
				using (FileStream stream = File.OpenRead(GetSaveFilePath(slot))) {
					loaded = new BinaryFormatter().Deserialize(stream) as IConstants;
				}
				Instance = Instance.LoadFromInstance(loaded);
				return null;
			} catch (Exception e) {
				Log.W("Cannot load gameplay constants from slot {0}: {1}", slot, e.Message);
				return e.Message;
			}
		}

		public static bool DeleteFile(int slot) {
			try {
				File.Delete(GetSaveFilePath(slot));
				return true;
			} catch (Exception e) {
				Log.W("Cannot delete gameplay constants slot {0}: {1}", slot, e.Message);
				return false;
			}
		}
	}
}
