// Stand-in for UnityEngine.SpriteMeshType: the values Unity has.
namespace UnityEngine
{
	public enum SpriteMeshType
	{
		FullRect = 0,
		Tight = 1
	}
}
