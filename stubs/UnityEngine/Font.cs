// Stand-in for UnityEngine.Font: a named font with a material; no glyphs are rendered, so its texture is
// never rebuilt and its character cache stays empty.
using System;

namespace UnityEngine
{
	public class Font : Object
	{
		public static event Action<Font> textureRebuilt;

		public Material material;
		public CharacterInfo[] characterInfo = new CharacterInfo[0];
	}
}
