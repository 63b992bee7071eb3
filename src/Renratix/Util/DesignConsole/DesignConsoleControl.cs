using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// One element of a design console screen. Screens draw their controls in order inside the
	/// console window with GUILayout.
	/// </summary>
	public abstract class DesignConsoleControl
	{
		/// <summary>
		/// Text is scaled against a 480x320 reference screen using the tighter axis, as GUIDialog
		/// does.
		/// </summary>
		public static float Scale
		{
			get { return Mathf.Min(Screen.width / 480.0f, Screen.height / 320.0f); }
		}

		internal static GUIStyle WindowStyle;
		internal static GUIStyle LabelStyle;
		internal static GUIStyle ButtonStyle;
		internal static GUIStyle ToggleStyle;
		internal static GUIStyle TextFieldStyle;
		private static float stylesScale;

		/// <summary>
		/// Builds the shared rich-text styles from GUI.skin, which can only be read inside OnGUI, and
		/// again when the screen size changes.
		/// </summary>
		internal static void InitializeStyles()
		{
			if (LabelStyle != null && stylesScale == Scale)
			{
				return;
			}
			stylesScale = Scale;
			WindowStyle = CreateStyle(GUI.skin.window, 14);
			LabelStyle = CreateStyle(GUI.skin.label, 12);
			LabelStyle.wordWrap = true;
			ButtonStyle = CreateStyle(GUI.skin.button, 14);
			ToggleStyle = CreateStyle(GUI.skin.toggle, 14);
			TextFieldStyle = CreateStyle(GUI.skin.textField, 14);
		}

		private static GUIStyle CreateStyle(GUIStyle skinStyle, int fontSize)
		{
			GUIStyle style = new GUIStyle(skinStyle);
			style.fontSize = (int)(fontSize * stylesScale);
			style.richText = true;
			return style;
		}

		/// <summary>
		/// Draws the control once; called by the screen on every GUI pass.
		/// </summary>
		public abstract void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen);
	}
}
