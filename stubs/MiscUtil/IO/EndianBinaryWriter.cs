// Stand-in for MiscUtil.IO.EndianBinaryWriter: writes numbers to a stream in its converter's byte order,
// text as UTF-8; Close disposes the stream.
using System;
using System.IO;
using System.Text;
using MiscUtil.Conversion;

namespace MiscUtil.IO
{
	public class EndianBinaryWriter : IDisposable
	{
		EndianBitConverter bitConverter;
		Stream stream;
		Encoding encoding = new UTF8Encoding(false);
		byte[] buffer = new byte[8];

		/// <summary>
		/// MiscUtil rejects a null converter or stream here; this stub does not check.
		/// </summary>
		public EndianBinaryWriter(EndianBitConverter bitConverter, Stream stream)
		{
			this.bitConverter = bitConverter;
			this.stream = stream;
		}

		public Stream BaseStream
		{
			get { return stream; }
		}

		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// After Dispose, writes fail with NullReferenceException here; MiscUtil throws
		/// ObjectDisposedException instead.
		/// </summary>
		public void Dispose()
		{
			if (stream != null)
			{
				stream.Dispose();
				stream = null;
			}
		}

		public void Flush()
		{
			stream.Flush();
		}

		public void Write(byte value)
		{
			stream.WriteByte(value);
		}

		public void Write(byte[] value)
		{
			stream.Write(value, 0, value.Length);
		}

		public void Write(char[] value)
		{
			Write(encoding.GetBytes(value));
		}

		public void Write(short value)
		{
			WriteNumber(value, 2);
		}

		public void Write(ushort value)
		{
			WriteNumber(value, 2);
		}

		public void Write(int value)
		{
			WriteNumber(value, 4);
		}

		public void Write(uint value)
		{
			WriteNumber(value, 4);
		}

		public void Write(long value)
		{
			WriteNumber(value, 8);
		}

		public void Write(ulong value)
		{
			WriteNumber(unchecked((long)value), 8);
		}

		void WriteNumber(long value, int size)
		{
			bitConverter.CopyBytes(value, size, buffer, 0);
			stream.Write(buffer, 0, size);
		}
	}
}
