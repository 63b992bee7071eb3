/*
 * Writes big-endian binary data, adding unsigned, timestamp, short and length-prefixed string
 * helpers to EndianBinaryWriter. All bytes pass through a private Stream wrapper. Outside a
 * segment, the wrapper forwards bytes to a BufferedStream over the target. Between BeginSegment
 * and EndSegment, it collects them in a growable in-memory buffer instead. The caller can then
 * read the segment length and call WriteSegment to copy the collected bytes to the target. A
 * positive maximum segment length makes overflowing writes throw SegmentException.
 */
using System;
using MiscUtil.Conversion;
using MiscUtil.IO;
using Renratix.Util;
using System.IO;
using System.Text;

namespace Renratix.Util {
    /// <summary>
    /// An EndianBinaryWriter which can have segmented writes, and has additional write methods to write additional types.
    /// </summary>
    public class ExtendedDataOutputStream : EndianBinaryWriter {
        /// <summary>
        /// Creates an ExtendedDataOutputStream which uses no segmentation.
        /// </summary>
        /// <param name="outputStream">The output stream to write to.</param>
        public ExtendedDataOutputStream(Stream outputStream) : this(outputStream, 0) {
        }

        /// <summary>
        /// Creates an ExtendedDataOutputStream optionally with a set max segment length (if the maxSegmentLength is positive).
        /// </summary>
        /// <param name="outputStream">The output stream to write to.</param>
        /// <param name="maxSegmentLength">The maximum segment length. Can be non-positive to signify no maximum segment length.</param>
        public ExtendedDataOutputStream(Stream outputStream, int maxSegmentLength) : base(new BigEndianBitConverter(), new OutputStreamWrapper(outputStream, maxSegmentLength)) {
        }

        public void WriteUnsignedLong(ulong v) {
            Write(v);
        }

        /// <summary>
        /// Takes a long but keeps only the low 32 bits, written as an unsigned 4-byte value.
        /// </summary>
        public void WriteUnsignedInt(long v) {
            Write((uint) v);
        }

        /// <summary>
        /// Always writes five bytes. These are the whole seconds of the millisecond timestamp (1500
        /// ms becomes 1, since integer division truncates) plus the time type as one byte, or five
        /// zero bytes for null.
        /// </summary>
        public void WriteTimestamp(Timestamp timestamp) {
            if(timestamp != null) {
                WriteUnsignedInt(timestamp.TimestampMillis / 1000);
                WriteByte((int) timestamp.TimeType);
            } else {
                WriteUnsignedInt(0);
                WriteByte(0);
            }
        }

        public void BeginSegment() {
            ((OutputStreamWrapper) BaseStream).BeginSegment();
        }

        public void EndSegment() {
            ((OutputStreamWrapper) BaseStream).EndSegment();
        }

        public int GetSegmentLength() {
            return ((OutputStreamWrapper) BaseStream).GetSegmentLength();
        }

        /// <summary>
        /// Can be called after EndSegment; it copies the collected bytes to the target without
        /// clearing them, and the next BeginSegment resets the length.
        /// </summary>
        public void WriteSegment() {
            ((OutputStreamWrapper) BaseStream).WriteSegment();
        }

        public void WriteByte(int value) {
            Write((byte) value);
        }

        public void WriteShort(int value) {
            Write((short) value);
        }

        /// <summary>
        /// Prefixes the string with its UTF-8 byte count as an unsigned 16-bit value, then writes
        /// the characters through the base writer's char-array overload.
        /// </summary>
        public void WriteUTF(string value) {
            ushort length = (ushort) Encoding.UTF8.GetByteCount(value);
            Write(length);
            Write(value.ToCharArray());
        }

        public void WriteInt(int value) {
            Write(value);
        }

        public void WriteLong(long value) {
            Write(value);
        }

        #region OutputStreamWrapper

        /// <summary>
        /// This is a wrapper class that is used in order to provide segmenting of written input (for signing).
        /// It also checks against the max segment length being exceeded when segmenting is occurring, which is
        /// important as segments cannot exceed a particular length.
        /// </summary>
        private class OutputStreamWrapper : Stream {
            /// <summary>
            /// Number of valid bytes at the start of segmentBuffer; reset only by BeginSegment.
            /// </summary>
            private int segmentLength;
            /// <summary>
            /// Allocated on the first segmented write and reused across segments.
            /// </summary>
            private byte[] segmentBuffer;
            private bool segmented;
            private int maxSegmentLength;
            /// <summary>
            /// Non-segmented writes and WriteSegment go through this buffer, so bytes reach the
            /// target only when it fills, is flushed or is closed.
            /// </summary>
            private BufferedStream wrappedStream;

            public OutputStreamWrapper(Stream outputStream, int maxSegmentLength) {
                wrappedStream = new BufferedStream(outputStream);
                this.maxSegmentLength = maxSegmentLength;
            }

            public override void WriteByte(byte b) {
                if(segmented) {
                    CheckBufferLength(1);
                    segmentBuffer[segmentLength] = b;
                    ++segmentLength;
                } else {
                    wrappedStream.WriteByte(b);
                }
            }

            public override void Write(byte[] array, int offset, int count) {
                if(segmented) {
                    CheckBufferLength(count);
                    Array.Copy(array, offset, segmentBuffer, segmentLength, count);
                    segmentLength += count;
                } else {
                    wrappedStream.Write(array, offset, count);
                }
            }

            /// <summary>
            /// Called before every segmented write. Example: with a max of 100 and 95 bytes
            /// collected, an 8-byte write needs 103, so segmenting is turned off and
            /// SegmentException is thrown with none of the 8 bytes stored. Later writes then go
            /// straight to the target until a new segment begins.
            /// </summary>
            private void CheckBufferLength(int writeLength) {
                if((maxSegmentLength > 0) && (segmentLength + writeLength) > maxSegmentLength) {
                    EndSegment();
                    throw new SegmentException("The max length of the segment has been exceeded.");
                }

                if(segmentBuffer == null) {
                    // The first buffer holds at least 1000 bytes, or the whole first write if that
                    // is larger.
                    segmentBuffer = new byte[Math.Max(writeLength, 1000)];
                } else if((segmentLength + writeLength) > segmentBuffer.Length) {
                    Grow(segmentLength + writeLength);
                }
            }

            /// <summary>
            /// Doubles the capacity, or uses minCapacity if doubling is not enough. Example: a
            /// 1000-byte buffer holding 990 bytes that receives 50 needs 1040, so it grows to 2000.
            /// A doubled size that overflows int falls back to int.MaxValue, and a negative
            /// minCapacity throws OutOfMemoryException.
            /// </summary>
            private void Grow(int minCapacity) {
                int oldCapacity = segmentBuffer.Length;
                int newCapacity = oldCapacity * 2;
                if(newCapacity - minCapacity < 0) {
                    newCapacity = minCapacity;
                }
                if(newCapacity < 0) {
                    if(minCapacity < 0) // overflow
                        throw new OutOfMemoryException();
                    newCapacity = int.MaxValue;
                }
                byte[] newArray = new byte[newCapacity];
                if(segmentLength > 0) {
                    Array.Copy(segmentBuffer, 0, newArray, 0, segmentLength);
                }
                segmentBuffer = newArray;
            }

            public int GetSegmentLength() {
                return segmentLength;
            }

            /// <summary>
            /// Throws if a segment is already open; the buffer itself is kept and overwritten from
            /// index 0.
            /// </summary>
            public void BeginSegment() {
                if(segmented) {
                    throw new SegmentException("Already segmented");
                }

                segmentLength = 0;
                segmented = true;
            }

            /// <summary>
            /// Stops collecting but keeps the bytes, so GetSegmentLength and WriteSegment still see
            /// them.
            /// </summary>
            public void EndSegment() {
                if(!segmented) {
                    throw new SegmentException("Not segmented during endSegment call.");
                }
                segmented = false;
            }

            public void WriteSegment() {
                if(segmentLength > 0) {
                    wrappedStream.Write(segmentBuffer, 0, segmentLength);
                }
            }

            /// <summary>
            /// Closing the BufferedStream flushes pending bytes before the target is closed.
            /// </summary>
            public override void Close() {
                wrappedStream.Close();
            }

            public override void Flush() {
                wrappedStream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count) {
                return wrappedStream.Read(buffer, offset, count);
            }

            public override long Seek(long offset, SeekOrigin origin) {
                return wrappedStream.Seek(offset, origin);
            }

            public override void SetLength(long value) {
                wrappedStream.SetLength(value);
            }

            public override bool CanRead {
                get { return false; }
            }

            public override bool CanSeek {
                get { return wrappedStream.CanSeek; }
            }

            public override bool CanWrite {
                get { return true; }
            }

            public override long Length {
                get { return wrappedStream.Length; }
            }

            public override long Position {
                get { return wrappedStream.Position; }
                set { wrappedStream.Position = value; }
            }
        }

        #endregion
    }
}
