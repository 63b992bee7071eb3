// Stand-in for UnityEngine.GUILayout: lays out and draws nothing; windows call their function, texts are
// recorded and buttons, toggles and text fields answer the host through GUI.
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's GUILayout, which arranges controls and reads the mouse and keyboard, these
	/// calls return their input unchanged or an answer from GUI. Window gives back screenRect as
	/// passed, Width returns an option holding no width, and BeginScrollView returns the same
	/// scroll position. Every GUIStyle and layout option is ignored.
	/// </summary>
	public static class GUILayout
	{
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			GUI.Record(text);
			func(id);
			return screenRect;
		}

		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return Window(id, screenRect, func, text, options);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUI.Pressed(text);
		}

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Pressed(text);
		}

		// A pressed toggle flips.
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			value = GUI.Pressed(text) ? !value : value;
			if (value)
				GUI.MarkOn(text);
			return value;
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUI.Record(text);
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUI.Record(text);
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return GUI.Field(text, -1);
		}

		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Field(text, maxLength);
		}

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Field(text, -1);
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		// Added for the design console. A slider takes the host's typed number (Host.TypeGuiText) as the next
		// text field would, clamped to its range.
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			float typed;
			if (float.TryParse(GUI.Field(value.ToString(), -1), out typed))
				return Mathf.Clamp(typed, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
			return value;
		}

		// Pressing an option's label selects it.
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
		{
			for (int i = 0; i < texts.Length; i++)
			{
				if (GUI.Pressed(texts[i]))
					selected = i;
			}
			if (selected >= 0 && selected < texts.Length)
				GUI.MarkOn(texts[selected]);
			return selected;
		}

		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Field(text, -1);
		}
	}
}
