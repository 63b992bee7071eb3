// Stand-in for UnityEngine.TextAsset: bytes of a resource file, and their UTF-8 text.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public string text
		{
			get { return new UTF8Encoding(false).GetString(m_Bytes); }
		}
	}
}
