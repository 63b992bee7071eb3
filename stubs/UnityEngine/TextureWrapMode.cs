// Stand-in for UnityEngine.TextureWrapMode: the values Unity has.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}
}
