// Stand-in for UnityEngine.TouchScreenKeyboard: an on-screen keyboard that stays open, keeping its text, until
// the host types into it and submits it (Host.SubmitKeyboard).
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard Current;

		TouchScreenKeyboard(string text)
		{
			this.text = text ?? "";
			active = true;
		}

		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; internal set; }
		public bool wasCanceled { get; internal set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			Current = new TouchScreenKeyboard(text);
			return Current;
		}
	}
}
