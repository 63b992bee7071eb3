// Stand-in for UnityEngine.EventSystems.EventSystem: the scene builds no UI event system, so current is null
// unless one is added.
namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current
		{
			get { return FindObjectOfType<EventSystem>(); }
		}
	}
}
