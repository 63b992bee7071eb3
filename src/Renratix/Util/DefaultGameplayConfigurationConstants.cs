using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renratix.Util {
	/// <summary>
	/// The framework's gameplay constants; a game derives its own and keeps them through
	/// GameplayConfigurationConstantsManager.
	/// </summary>
	[Serializable]
	public class DefaultGameplayConfigurationConstants : GameplayConfigurationConstantsManager.IConstants {
		/// <summary>
		/// Values set from the design console; they win over the configuration file's variables.
		/// </summary>
		public Dictionary<string, double> DesignConsoleValueOverrides = new Dictionary<string, double>();

		public bool UseLocalTime { get; set; }

		public NetworkReachability? OverrideReachability { get; set; }

		/// <summary>
		/// The device clock when UseLocalTime is set, else the best guess at server time.
		/// </summary>
		public DateTime Now {
			get { return UseLocalTime ? DateTime.Now : TimeUtil.BestGuessCurrentDateTime; }
		}

		public virtual GameplayConfigurationConstantsManager.IConstants ResetToDefaults() {
			return new DefaultGameplayConfigurationConstants();
		}

		public virtual GameplayConfigurationConstantsManager.IConstants LoadFromInstance(GameplayConfigurationConstantsManager.IConstants loadedInstance) {
			return loadedInstance ?? this;
		}
	}
}
