/*
 * Loads a property list from a Resources TextAsset and exposes its root dictionary; StaticConfig
 * loads the file named by FileName on first use.
 */
using Renratix.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Renratix.Config {
	public class StaticConfigurationFile {
		private const string FileName = "staticconfig.plist";

		public Dictionary<string, object> Configuration { get; set; }

		public StaticConfigurationFile(string resourceName) {
			var asset = Resources.Load<TextAsset>(resourceName);
			// If the asset is missing, Configuration stays null; the cast throws if the plist root
			// is not a dictionary.
			if (asset != null) {
				var rawData = asset.bytes;
				var plist = new PropertyList(rawData, 0, rawData.Length);
				this.Configuration = (Dictionary<string, object>)plist.RootObject;
			}
			
		}

		private static Dictionary<string, object> staticConfig;
		public static Dictionary<string, object> StaticConfig {
			get {
				// A null result is not kept, so a missing file is loaded again on every access.
				if (staticConfig == null) {
					staticConfig = new StaticConfigurationFile(FileName).Configuration;
				}
				return staticConfig;
			}
		}

	}
}
