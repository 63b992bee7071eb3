using System;
using System.Collections.Generic;
using System.IO;

namespace Renratix.Util
{
	/// <summary>
	/// One instance per file path, shared through static registries; the registries themselves are
	/// read and written without any lock.
	/// </summary>
	public class ConcreteDebug
	{
		private static Dictionary<string, ConcreteDebug> debugObjects = new Dictionary<string, ConcreteDebug> ();
		// each category will have a list of debug objects associated with it
		private static Dictionary<string, List<ConcreteDebug>> categoryLists = new Dictionary<string, List<ConcreteDebug>>();

		private const int maxEntries = 5;
		private LimitedEntryFile file;
		private string filePath;
		private string category;
		private object lockObject = new object();

		private ConcreteDebug(string filePath, string category) {
			this.filePath = filePath;
			this.category = category;
			file = new LimitedEntryFile (filePath, maxEntries);
		}

		/// <summary>
		/// The category is only used when the path is new; a later call with the same path and
		/// another category returns the existing object unchanged.
		/// </summary>
		public static ConcreteDebug FindOrCreateDebug(string filePath, string category) {
			ConcreteDebug obj = debugObjects.Get(filePath);
			if (obj == null) {
				// make a new ConcreteDebug
				obj = new ConcreteDebug (filePath, category);
				// add it to the categoryLists as well as debugObjects
				debugObjects.Add (filePath, obj);
				var catList = categoryLists.Get (category);
				if (catList == null) {
					catList = new List<ConcreteDebug> ();
					categoryLists.Add (category, catList);
				}
				catList.Add (obj);
			}
			return obj;
		}

		public void AddMessage (string message) {
			message = string.Format ("{0:G} - {1}", DateTime.Now, message);
			lock (lockObject) {
				var bytes = message.GetBytes();
				// failsafe when file runs out of space, discard file and make new one
				if (!file.CanWrite()) {
					file = new LimitedEntryFile (filePath, maxEntries);
				}
				file.WriteBytes(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// The registry removal runs under this instance's lock only, so it does not serialize
		/// against other instances or FindOrCreateDebug.
		/// </summary>
		public void Discard(bool deleteFile) {
			lock(lockObject) {
				try {
				debugObjects.Remove (filePath);
				// remove self from categoryLists
				var catList = categoryLists.Get (category);
				if (catList != null) {
					catList.Remove (this);
				}
				} catch (Exception) {

				}
				file.FlushAndClose ();
				if (deleteFile) {
					File.Delete (filePath);
				}
			}
		}

		/// <summary>
		/// Returns null for a category that never had a debug object, and the live list rather than
		/// a copy.
		/// </summary>
		public static List<ConcreteDebug> GetDebugForCategory(string category) {
			return categoryLists.Get (category);
		}

		// For every entry in the file, append the string to one string
		// Each LimitedEntryFile has a maximum of 5 entries
		public string GetEntriesToReportToServer() {
			string result = string.Format ("Debug objects for {0}\n", filePath);
			byte[] currentBytes = null;
			// Reads at most maxEntries entries; stops early at the first missing one.
			for (int i = 0; i < maxEntries; ++i) {
				currentBytes = file.ReadEntry (i);
				// failsafe when for some reason the file contains less than the max number of entries
				if (currentBytes == null) {
					break;
				}
				result += (currentBytes.GetString () + "\n");
			}
			return result;
		}
	}
}
