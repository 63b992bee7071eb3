using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Renratix.Util;

namespace Renratix.Util {
    /// <summary>
    /// Entry point for the current game time. It honours the overrides in the gameplay constants
    /// when they are loaded.
    /// </summary>
    public class GameTime {
        /// <summary>
        /// Returns <c>DateTime.Now</c>, *unless* local/server time overrides are in effect. If you need this
        /// method for some reason but are only referencing this library in editor mode, you can just use
        /// <c>TimeUtil.BestGuessCurrentDateTime</c> instead.
        /// </summary>
        public static DateTime Now {
            get {
                    // With no constants instance, this falls back to the device's best-guess
                    // clock.
                    GameplayConfigurationConstantsManager.IConstants constants = GameplayConfigurationConstantsManager.Instance;
                    return (constants != null ? constants.Now : TimeUtil.BestGuessCurrentDateTime);
            }
        }

        /// <summary>
        /// Returns <c>true</c> if this build is using the local device to get the current time;
        /// returns <c>false</c> if the server is being used. If no override method is in effect, this value
        /// will always be <c>false</c>.
        /// </summary>
        public static bool UsingDeviceTime {
            get {
                GameplayConfigurationConstantsManager.IConstants constants = GameplayConfigurationConstantsManager.Instance;
                // With no constants instance, this reports false.
                return (constants != null ? constants.UseLocalTime : false);
            }
        }
    }
}
