// Stand-in for UnityEngine.HorizontalWrapMode: the values Unity has.
namespace UnityEngine
{
	public enum HorizontalWrapMode
	{
		Wrap = 0,
		Overflow = 1
	}
}
