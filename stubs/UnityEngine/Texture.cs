// Stand-in for UnityEngine.Texture: holds its size and wrap mode; no pixels are kept on a GPU.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
		public TextureWrapMode wrapMode;
	}
}
