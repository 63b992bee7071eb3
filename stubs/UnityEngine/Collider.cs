// Stand-in for UnityEngine.Collider: a shape on a GameObject that ray casts can hit.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}
}
