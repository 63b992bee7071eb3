// Stand-in for UnityEngine.Mesh: holds its vertex data; bounds are those of its vertices.
namespace UnityEngine
{
	public class Mesh : Object
	{
		/// <summary>
		/// Unlike Unity's vertices getter, which returns a copy, this field exposes the mesh's own
		/// array.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			triangles = new int[0];
		}

		public Bounds bounds
		{
			get
			{
				if (vertices == null || vertices.Length == 0)
					return new Bounds(Vector3.zero, Vector3.zero);
				Bounds b = new Bounds(vertices[0], Vector3.zero);
				foreach (Vector3 v in vertices)
					b.Encapsulate(v);
				return b;
			}
		}
	}
}
