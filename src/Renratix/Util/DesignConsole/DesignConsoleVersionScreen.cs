/*
 * Lists build and engine details as text rows fixed at construction, with fallbacks where a source
 * is unavailable.
 */
using UnityEngine;
using Renratix.Sauron;
using Renratix;
using System;

namespace Renratix.Util.DesignConsole
{
	public class DesignConsoleVersionScreen : DesignConsoleScreen
	{
		public DesignConsoleVersionScreen() : base("Version Information")
		{
			AddText(UnityEngine.Application.productName + " v. " + UnityEngine.Application.version + " (build " + BuildInfo.BuildNumber + ")");
			AddText("Bundle: " + UnityEngine.Application.identifier);
			AddText("Build name: " + BuildInfo.BuildName);
			// A null Builder is shown as a placeholder instead.
			AddText("Built on " + BuildInfo.BuildDate + " by " + (BuildInfo.Builder ?? "[Could not determine]"));
			AddText("Engine Version: " + UnityEngine.Application.unityVersion);
			
			var instance = Renratix.Sauron.Sauron.Instance;
			// When Sauron.Instance is null, the app config ID is replaced by a red notice written
			// with rich-text color markup.
			if(instance != null)
			{
				AddText("App Config ID: " + instance.AppConfigID);
			}
			else
			{
				AddText("<color=red>Sauron not available</color>");
			}
			
			// Read twice; the ID is shown only when the cached value exists.
			if(DeviceUID.GetCachedDeviceUID() != null)
			{
				AddText("Analytics device ID: " + DeviceUID.GetCachedDeviceUID().ID);
			}
			else
			{
				AddText("Analytics device ID not initialized");
			}
		}
	}
}
