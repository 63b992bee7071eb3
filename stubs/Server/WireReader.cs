// Stand-in for the maker's server: reads the client's big-endian streams (UTF = u16 byte count + UTF-8).
using System.IO;
using System.Text;

namespace ServerStandIn
{
	internal class WireReader
	{
		readonly byte[] data;
		int position;

		public WireReader(byte[] data, int start)
		{
			this.data = data;
			position = start;
		}

		public int Remaining
		{
			get { return data.Length - position; }
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0 || count > Remaining)
				throw new EndOfStreamException();
			byte[] result = new byte[count];
			System.Array.Copy(data, position, result, 0, count);
			position += count;
			return result;
		}

		public byte ReadByte()
		{
			return ReadBytes(1)[0];
		}

		public bool ReadBool()
		{
			return ReadByte() != 0;
		}

		public ulong ReadULong()
		{
			byte[] b = ReadBytes(8);
			ulong value = 0;
			for (int i = 0; i < 8; i++)
				value = (value << 8) | b[i];
			return value;
		}

		public long ReadLong()
		{
			return (long)ReadULong();
		}

		public int ReadInt()
		{
			byte[] b = ReadBytes(4);
			return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
		}

		public string ReadUTF()
		{
			byte[] b = ReadBytes(2);
			return Encoding.UTF8.GetString(ReadBytes((b[0] << 8) | b[1]));
		}
	}
}
