// Stand-in for UnityEngine.TextureFormat: the values the code names, numbered as in Unity.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
