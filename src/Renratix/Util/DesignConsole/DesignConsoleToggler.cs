using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// Shows and hides the design console. The console lives on its own object that survives scene
	/// loads; it is active only while the console is shown.
	/// </summary>
	public static class DesignConsoleToggler
	{
		private static DesignConsoleDisplayer displayer;

		/// <summary>
		/// Creates the hidden console object; called once at boot.
		/// </summary>
		public static void Initialize()
		{
			if (displayer != null)
			{
				return;
			}
			GameObject console = new GameObject("Design Console");
			console.SetActive(false);
			displayer = console.AddComponent<DesignConsoleDisplayer>();
			Object.DontDestroyOnLoad(console);
		}

		public static bool DesignConsoleEnabled
		{
			get { return displayer != null && displayer.gameObject.activeSelf; }
			set
			{
				Initialize();
				displayer.gameObject.SetActive(value);
			}
		}
	}
}
