// Stand-in for the maker's server: writes the client's big-endian streams (UTF = u16 byte count + UTF-8).
using System.IO;
using System.Text;

namespace ServerStandIn
{
	internal class WireWriter
	{
		readonly MemoryStream stream = new MemoryStream();

		public void Byte(int value)
		{
			stream.WriteByte((byte)value);
		}

		public void Bool(bool value)
		{
			Byte(value ? 1 : 0);
		}

		public void Bytes(byte[] value)
		{
			stream.Write(value, 0, value.Length);
		}

		public void Int(long value)
		{
			for (int shift = 24; shift >= 0; shift -= 8)
				Byte((int)(value >> shift));
		}

		public void Long(long value)
		{
			for (int shift = 56; shift >= 0; shift -= 8)
				Byte((int)(value >> shift));
		}

		public void ULong(ulong value)
		{
			Long((long)value);
		}

		public void UTF(string value)
		{
			byte[] b = Encoding.UTF8.GetBytes(value ?? string.Empty);
			Byte(b.Length >> 8);
			Byte(b.Length);
			Bytes(b);
		}

		public int Length
		{
			get { return (int)stream.Length; }
		}

		public byte[] ToArray()
		{
			return stream.ToArray();
		}
	}
}
