// Stand-in for the host's input: how the start and the tests play the finger, the back key and the keyboard.
namespace UnityEngine
{
	public static partial class Host
	{
		// Seen by Input.touches in the next frame (one touch per finger per frame, in queue order).
		public static void QueueTouch(Touch t)
		{
			Input.QueueTouch(t);
		}

		// Input.GetKeyUp(key) is true during the next frame.
		public static void PressKey(KeyCode k)
		{
			Input.QueueKey(k);
		}

		// Types text into the last opened on-screen keyboard and closes it as done; false if none is open.
		public static bool SubmitKeyboard(string text)
		{
			TouchScreenKeyboard keyboard = TouchScreenKeyboard.Current;
			if (keyboard == null || keyboard.done || keyboard.wasCanceled)
				return false;
			keyboard.text = text;
			keyboard.done = true;
			keyboard.active = false;
			return true;
		}
	}
}
