// Stand-in for UnityEngine.Touch: one finger on the screen in one frame, as the host queues it.
namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
		public int tapCount { get; set; }
	}
}
