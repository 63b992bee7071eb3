// Stand-in for UnityEngine.SpritePackingMode: the values Unity has.
namespace UnityEngine
{
	public enum SpritePackingMode
	{
		Tight = 0,
		Rectangle = 1
	}
}
