// Stand-in for UnityEngine.Physics: ray casts against the enabled BoxColliders of active objects, each box
// placed, rotated and scaled by its transform in world space. No bodies, no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		// The nearest hit.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit hit in RaycastAll(ray))
			{
				if (!found || hit.distance < hitInfo.distance)
					hitInfo = hit;
				found = true;
			}
			return found;
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				float distance;
				if (box.enabled && box.Intersect(ray, out distance))
				{
					RaycastHit hit = new RaycastHit();
					hit.collider = box;
					hit.distance = distance;
					hit.point = ray.GetPoint(distance);
					hits.Add(hit);
				}
			}
			return hits.ToArray();
		}
	}
}
