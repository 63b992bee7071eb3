// Stand-in for UnityEngine.Texture2D: holds its size and format; LoadImage takes the size of a PNG or
// JPEG from its header; pixels are not kept.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		public TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			this.format = format;
		}

		public void SetPixel(int x, int y, Color color)
		{
		}

		public void Apply()
		{
		}

		// True for PNG or JPEG data, whose size the texture takes; anything else fails as in Unity.
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 24)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data[0] != 0xFF || data[1] != 0xD8)
				return false;
			// JPEG: walk the segments to the start-of-frame marker, which holds the height and width.
			int i = 2;
			while (i + 9 < data.Length && data[i] == 0xFF)
			{
				int marker = data[i + 1];
				if (marker >= 0xC0 && marker <= 0xC3)
				{
					m_Height = (data[i + 5] << 8) | data[i + 6];
					m_Width = (data[i + 7] << 8) | data[i + 8];
					return true;
				}
				i += 2 + ((data[i + 2] << 8) | data[i + 3]);
			}
			return false;
		}
	}
}
