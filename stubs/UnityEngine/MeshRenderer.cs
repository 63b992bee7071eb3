// Stand-in for UnityEngine.MeshRenderer: draws nothing; its bounds are those of the TextMesh or the mesh
// on its GameObject.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			TextMesh text = GetComponent<TextMesh>();
			if (text != null)
				return text.LocalBounds();
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null)
				return filter.sharedMesh.bounds;
			return base.LocalBounds();
		}
	}
}
