// Stand-in for MiscUtil.IO.EndianBinaryReader: reads numbers from a stream in its converter's byte
// order; Close disposes the stream.
using System;
using System.IO;
using MiscUtil.Conversion;

namespace MiscUtil.IO
{
	public class EndianBinaryReader : IDisposable
	{
		EndianBitConverter bitConverter;
		Stream stream;
		byte[] buffer = new byte[8];

		/// <summary>
		/// MiscUtil rejects a null converter or stream here; this stub does not check.
		/// </summary>
		public EndianBinaryReader(EndianBitConverter bitConverter, Stream stream)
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
		/// After Dispose, reads fail with NullReferenceException here; MiscUtil throws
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

		public int Read(byte[] data, int index, int count)
		{
			return stream.Read(data, index, count);
		}

		public byte ReadByte()
		{
			ReadExactly(1);
			return buffer[0];
		}

		public bool ReadBoolean()
		{
			return ReadByte() != 0;
		}

		public byte[] ReadBytes(int count)
		{
			byte[] data = new byte[count];
			int total = 0;
			while (total < count)
			{
				int read = stream.Read(data, total, count - total);
				if (read <= 0)
				{
					Array.Resize(ref data, total);
					break;
				}
				total += read;
			}
			return data;
		}

		public short ReadInt16()
		{
			return unchecked((short)ReadNumber(2));
		}

		public ushort ReadUInt16()
		{
			return unchecked((ushort)ReadNumber(2));
		}

		public int ReadInt32()
		{
			return unchecked((int)ReadNumber(4));
		}

		public uint ReadUInt32()
		{
			return unchecked((uint)ReadNumber(4));
		}

		public long ReadInt64()
		{
			return ReadNumber(8);
		}

		public ulong ReadUInt64()
		{
			return unchecked((ulong)ReadNumber(8));
		}

		long ReadNumber(int size)
		{
			ReadExactly(size);
			return bitConverter.ToNumber(buffer, 0, size);
		}

		void ReadExactly(int size)
		{
			int total = 0;
			while (total < size)
			{
				int read = stream.Read(buffer, total, size - total);
				if (read <= 0)
				{
					throw new EndOfStreamException("End of stream reached with " + (size - total) + " byte(s) left to read.");
				}
				total += read;
			}
		}
	}
}
