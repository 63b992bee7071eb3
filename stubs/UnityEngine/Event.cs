// Stand-in for UnityEngine.Event: the GUI event being handled; each OnGUI pass here is a repaint.
namespace UnityEngine
{
	public class Event
	{
		static readonly Event repaint = new Event();

		public static Event current
		{
			get { return repaint; }
		}

		public EventType type
		{
			get { return EventType.Repaint; }
		}
	}
}
