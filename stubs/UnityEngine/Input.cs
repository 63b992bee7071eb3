// Stand-in for UnityEngine.Input: touches and key releases fed by the host (Host.QueueTouch, Host.PressKey).
// A queued touch is seen in one frame (one touch per finger per frame); a pressed key is up for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly object s_Lock = new object();
		static readonly List<Touch> s_QueuedTouches = new List<Touch>();
		static readonly List<KeyCode> s_QueuedKeys = new List<KeyCode>();
		static readonly List<KeyCode> s_KeysUp = new List<KeyCode>();
		static Touch[] s_Touches = new Touch[0];

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_KeysUp.Contains(key);
		}

		internal static void QueueTouch(Touch touch)
		{
			lock (s_Lock)
				s_QueuedTouches.Add(touch);
		}

		internal static void QueueKey(KeyCode key)
		{
			lock (s_Lock)
				s_QueuedKeys.Add(key);
		}

		// Called by the host at the start of each frame: the first queued touch of each finger, and
		// the queued keys, become this frame's input.
		internal static void BeginFrame()
		{
			lock (s_Lock)
			{
				List<Touch> frame = new List<Touch>();
				List<int> fingers = new List<int>();
				for (int i = 0; i < s_QueuedTouches.Count; i++)
				{
					Touch touch = s_QueuedTouches[i];
					if (fingers.Contains(touch.fingerId))
						continue;
					fingers.Add(touch.fingerId);
					frame.Add(touch);
					s_QueuedTouches.RemoveAt(i--);
				}
				s_Touches = frame.ToArray();
				s_KeysUp.Clear();
				s_KeysUp.AddRange(s_QueuedKeys);
				s_QueuedKeys.Clear();
			}
		}

		// Called by the host at the end of each frame.
		internal static void EndFrame()
		{
			lock (s_Lock)
			{
				s_Touches = new Touch[0];
				s_KeysUp.Clear();
			}
		}

		internal static void ResetInput()
		{
			lock (s_Lock)
			{
				s_QueuedTouches.Clear();
				s_QueuedKeys.Clear();
				s_Touches = new Touch[0];
				s_KeysUp.Clear();
				TouchScreenKeyboard.Current = null;
			}
		}
	}
}
