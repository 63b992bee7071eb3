// Stand-in for UnityEngine.BoxCollider: a box (center, size in local space) that rays hit in world space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		// Slab test in the box's local space; a ray that starts inside the box does not hit it, as in Unity.
		internal bool Intersect(Ray ray, out float distance)
		{
			distance = 0f;
			Matrix4x4 toLocal = transform.localToWorldMatrix.inverse;
			Vector3 lo = toLocal.MultiplyPoint3x4(ray.origin) - center;
			Vector3 ld = toLocal.MultiplyVector(ray.direction);
			float[] o = { lo.x, lo.y, lo.z };
			float[] d = { ld.x, ld.y, ld.z };
			float[] half = { Mathf.Abs(size.x) * 0.5f, Mathf.Abs(size.y) * 0.5f, Mathf.Abs(size.z) * 0.5f };
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Mathf.Abs(d[axis]) < 1e-9f)
				{
					if (o[axis] < -half[axis] || o[axis] > half[axis])
						return false;
					continue;
				}
				float t1 = (-half[axis] - o[axis]) / d[axis];
				float t2 = (half[axis] - o[axis]) / d[axis];
				enter = Mathf.Max(enter, Mathf.Min(t1, t2));
				exit = Mathf.Min(exit, Mathf.Max(t1, t2));
			}
			if (enter > exit || enter < 0f)
				return false;
			distance = enter;
			return true;
		}
	}
}
