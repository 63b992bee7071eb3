/*
 * Runs the app's one-time startup sequence from a Unity component, either on Awake or through an
 * explicit Initialize call. The sequence calls a static Java method through the Android bridge and
 * records the device name and ID into save metadata. It then touches several singletons so they
 * exist, clears the web cache, starts a reachability check, and initializes inventory and
 * currency. A static flag makes the sequence run at most once per process, however many instances
 * exist. Afterwards DoInitialization is sent to the other components on the same GameObject.
 */
using Renratix.Network;
using Renratix.Sauron;
using Renratix.Util.DesignConsole;
using UnityEngine;
using Renratix.Saving;
using Renratix.Saving.Versioning;
using Renratix.Util;

namespace Renratix {
	public class InitializationScript : MonoBehaviour {
        private static bool initialized=false;
        private bool initializeOnAwake=true;
        
        public bool InitializeOnAwake {
            get { return initializeOnAwake; }
            set { initializeOnAwake = value; }
        }
        
	    private void Awake () {
            if(initializeOnAwake) {
                Initialize();
            }
        }

        public void Initialize() {
            if(initialized) {
                return;
            }
            
            // Set before the work starts, so a nested call returns early and a failure partway
            // through is not retried.
            initialized=true;
            InitializeRenratix ();
            SendMessage("DoInitialization", SendMessageOptions.DontRequireReceiver);
        }

	    private void InitializeRenratix () {
            AndroidJavaClass WWWConnectionClass = new AndroidJavaClass("com.valdarel.unityjavabridge.WWWConnection");
            WWWConnectionClass.CallStatic("InitCSWWWConnection");
            
            var deviceName = SystemInfo.deviceName;
            if(string.IsNullOrEmpty(deviceName) || deviceName == "<unknown>") {
                // If the deviceName is empty/null, fall back on the deviceModel, which should always be set (but may not uniquely identify the user's phone).
                deviceName = SystemInfo.deviceModel;
            }
            Renratix.Saving.Metadata.DeviceNameAtLaunch = deviceName;
            Metadata.DeviceIDAtLaunch = DeviceUID.GetStandardDeviceID();

            // Make the various singletons spawn
            var threadingUtil = ThreadingUtil.Instance;
            var serverTimeKey = ThreadLocalNotificationCenterKeys.CSServerTimeReceivedNotification;
            var aragog = Aragog.Instance;
            DesignConsoleToggler.Initialize();
            AudioUtil.Initialize();
            WWWCache.ClearCache();
            ReachabilityChecker.Instance.CheckNow();

            InventoryManager.Initialize();
            CurrencyManager.Initialize();
	    }
	}
}
