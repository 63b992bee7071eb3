// Stand-in for UnityEngine.VerticalWrapMode: the values Unity has.
namespace UnityEngine
{
	public enum VerticalWrapMode
	{
		Truncate = 0,
		Overflow = 1
	}
}
