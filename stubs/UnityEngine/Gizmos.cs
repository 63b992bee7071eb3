// Stand-in for UnityEngine.Gizmos: editor drawing; draws nothing.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Matrix4x4 matrix { get; set; }

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}
}
