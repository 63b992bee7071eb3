// Stand-in for UnityEngine.GeometryUtility: frustum planes of a world-to-clip matrix.
namespace UnityEngine
{
	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Matrix4x4 m = worldToProjectionMatrix;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float sign = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
				float d = m[3, 3] + sign * m[row, 3];
				float length = n.magnitude;
				planes[i] = new Plane(n, d / length);
			}
			return planes;
		}
	}
}
