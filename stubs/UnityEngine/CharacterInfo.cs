// Stand-in for UnityEngine.CharacterInfo: a cached glyph's character and point size.
namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int index;
		public int size;
	}
}
