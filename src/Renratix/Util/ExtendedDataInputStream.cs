/*
 * Reads big-endian values from a stream that an InputStreamWrapper buffers and can limit to a
 * segment of a set byte count. The wrapper's fields segmented, segmentLength and
 * segmentLengthRemaining are shared by every read and segment call. Only one segment is open at a
 * time: BeginSegment opens it, and EndSegment or SkipToEndOfSegment need it open. A read past the
 * segment end closes the segment and throws SegmentException.
 */
using System.IO;
using System.Text;
using Renratix.Common;
using MiscUtil.Conversion;
using MiscUtil.IO;

namespace Renratix.Util
{
	public class ExtendedDataInputStream : EndianBinaryReader
	{

		/// <summary>
		/// The base reader reads through this wrapper, so the segment methods can cast BaseStream
		/// back to it, and every read is counted against the segment.
		/// </summary>
		public ExtendedDataInputStream(Stream inputStream) : base(new BigEndianBitConverter(), new InputStreamWrapper(inputStream))
		{
		}

		public ulong ReadUnsignedLong()
		{
			return this.ReadUInt64();
		}

		/// <summary>
		/// The UInt32 is widened to long, so values above int.MaxValue stay positive.
		/// </summary>
		public long ReadUnsignedInt()
		{
			return this.ReadUInt32();
		}

		public Timestamp ReadTimestamp()
		{
			// The stored count is scaled by 1000, so 5 becomes 5000. The nature byte is read in
			// every case, but only values 1 to 4 give a Timestamp; any other value returns null.
			long timestamp = this.ReadUnsignedInt() * 1000;
			int nature = this.ReadByte();

			if (nature > 0 && nature <= 4)
			{
				return new Timestamp(timestamp, (Timestamp.TimestampType)nature);
			}
			else
			{
				return null;
			}
		}

		public int ReadUnsignedShort()
		{
			return this.ReadUInt16();
		}

		public string ReadUTF()
		{
			// The prefix counts bytes, not characters, so the encoded string is at most 65535
			// bytes.
			int length = this.ReadUnsignedShort();
			byte[] bytes = this.ReadBytes(length);
			return System.Text.Encoding.UTF8.GetString(bytes);
		}

		public int ReadInt()
		{
			return this.ReadInt32();
		}

		public short ReadShort()
		{
			return this.ReadInt16();
		}

		public int ReadUnsignedByte()
		{
			return this.ReadByte();
		}

		public void ReadFully(byte[] buffer)
		{
			this.ReadFully(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Loops because Read may return fewer bytes than asked. At end of stream it stops without
		/// an error and leaves the rest of the buffer unchanged.
		/// </summary>
		public void ReadFully(byte[] buffer, int index, int count)
		{
			int totalCount = 0;
			while (totalCount < count)
			{
				int read = this.Read(buffer, index + totalCount, count - totalCount);
				totalCount += read;
				if (read <= 0)
				{
					break;
				}
			}
		}

		public long ReadLong()
		{
			return this.ReadInt64();
		}


		// Segment handling functions

		public void BeginSegment(int bytes)
		{
			((InputStreamWrapper)BaseStream).BeginSegment(bytes);
		}

		/// <summary>
		/// Passing true makes it throw when no segment is open. It also throws when unread bytes
		/// remain, after skipping them.
		/// </summary>
		public void EndSegment()
		{
			((InputStreamWrapper)BaseStream).EndSegment(true);
		}

		public void SkipToEndOfSegment()
		{
			((InputStreamWrapper)BaseStream).SkipToEndOfSegment();
		}

		public int GetSegmentLengthRemaining()
		{
			return ((InputStreamWrapper)BaseStream).GetSegmentLengthRemaining();
		}

		public class InputStreamWrapper : Stream
		{

			/// <summary>
			/// -1 in both length fields means no segment is open.
			/// </summary>
			private int segmentLength = -1;
			private int segmentLengthRemaining = -1;
			private bool segmented = false;

			private BufferedStream wrappedStream;

			public InputStreamWrapper(Stream inputStream)
			{
				wrappedStream = new BufferedStream(inputStream);
			}

			public override int ReadByte()
			{

				if (segmented)
				{
					// The check runs before reading, so a read that would cross the segment end
					// throws before the byte is consumed.
					CheckRemainingLength(1);
				}

				int b = wrappedStream.ReadByte();

				// -1 marks end of stream, so it is not counted against the segment.
				if (segmented && b != -1)
				{
					segmentLengthRemaining--;
				}

				return b;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{

				if (segmented)
				{
					// The check uses the requested count, not the bytes actually returned. With 4
					// bytes left, asking for 8 throws even near end of stream.
					CheckRemainingLength(count);
				}

				int read = wrappedStream.Read(buffer, offset, count);

				if (segmented)
				{
					segmentLengthRemaining -= read;
				}

				return read;
			}

			private void CheckRemainingLength(int readLength)
			{

				// The segment is closed quietly before the throw. With 3 bytes left and 4 asked,
				// those 3 are skipped, the state resets, and then SegmentException is raised.
				if (segmentLengthRemaining - readLength < 0)
				{
					EndSegment(false);
					throw new SegmentException("The end of the segment has been overflowed.");
				}
			}

			public int GetSegmentLength()
			{
				return segmentLength;
			}

			public int GetSegmentLengthRemaining()
			{
				return segmentLengthRemaining;
			}

			public void BeginSegment(int segmentLength)
			{

				if (segmented)
				{
					// Already set
					throw new SegmentException("A segment has already been set.");
				}

				this.segmentLength = segmentLength;
				this.segmentLengthRemaining = segmentLength;
				this.segmented = true;
			}

			public void EndSegment(bool throwException)
			{

				if (!segmented)
				{
					if (throwException)
					{
						throw new SegmentException("No segment has been set.");
					}
					else
					{
						return;
					}
				}

				try
				{
					if (segmentLengthRemaining > 0)
					{
						AdvanceNumberOfBytes(segmentLengthRemaining);

						if (throwException)
						{
							// The throw comes after the skip, so the stream already sits at the
							// segment end.
							throw new SegmentException("End of segment had not been reached. Skipped to end.");
						}
					}
				}
				finally
				{
					// This runs in finally, so the state resets even when skipping or the throw
					// above fails, and a new segment can begin.
					segmentLength = -1;
					segmentLengthRemaining = -1;
					segmented = false;
				}
			}

			public void SkipToEndOfSegment()
			{
				if (!segmented)
				{
					throw new SegmentException("No segment has been set.");
				}

				// The segment stays open with 0 remaining, so a later EndSegment(true) closes it
				// without throwing.
				AdvanceNumberOfBytes(segmentLengthRemaining);
				segmentLengthRemaining = 0;
			}

			private void AdvanceNumberOfBytes(int numberOfBytes)
			{
				// The skipped bytes go into a scratch array and are discarded. The loop stops
				// early at end of stream.
				byte[] array = new byte[numberOfBytes];
				int skipped = 0;
				while (skipped < numberOfBytes)
				{
					int read = wrappedStream.Read(array, skipped, numberOfBytes - skipped);
					if (read <= 0)
					{
						break;
					}
					skipped += read;
				}
			}

			public override void Flush()
			{
				wrappedStream.Flush();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				// Seeking goes straight to the wrapped stream and does not change
				// segmentLengthRemaining.
				return wrappedStream.Seek(offset, origin);
			}

			public override void SetLength(long value)
			{
				wrappedStream.SetLength(value);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				wrappedStream.Write(buffer, offset, count);
			}


			/// <summary>
			/// Gets a value indicating whether the current stream supports reading.
			/// </summary>
			public override bool CanRead
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Gets a value indicating whether the current stream supports seeking.
			/// </summary>
			public override bool CanSeek
			{
				get
				{
					   return wrappedStream.CanSeek;
				}
			}

			/// <summary>
			/// Gets a value indicating whether the current stream supports writing.
			/// </summary>
			public override bool CanWrite
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// Gets the length in bytes of the stream.
			/// </summary>
			public override long Length
			{
				get
				{
					   return wrappedStream.Length;
				}
			}

			public override long Position
			{
				get
				{
					return wrappedStream.Position;
				}
				set
				{
					wrappedStream.Position = value;
				}
			}
		}

	}

}
