/*
 * Implements big-endian byte order for an endian converter base class: its overrides write a
 * value's low bytes most significant first and read them back in that order.
 */
using System;

namespace MiscUtil.Conversion
{
    /// <summary>
    /// Equivalent of System.BitConverter, but with big-endian byte order.
    /// </summary>
    public sealed class BigEndianBitConverter : EndianBitConverter
    {
        public BigEndianBitConverter()
        {
        }

        public sealed override bool IsLittleEndian()
        {
            return false;
        }

        public sealed override Endianness Endianness
        {
            get
            {
                return Endianness.BigEndian;
            }
        }

        protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
        {
            int endOffset = index + bytes - 1;
            for (int i = 0; i < bytes; i++)
            {
                // Fills the buffer from the end backwards so the least significant byte lands
                // last; for example, 0x1234 with bytes=2 is written as 0x12, 0x34.
                buffer[endOffset - i] = unchecked((byte)(value & 0xff));
                value >>= 8;
            }
        }

        protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
        {
            long ret = 0;
            for (int i = 0; i < bytesToConvert; i++)
            {
                // Each step shifts the earlier bytes up, so 0x12, 0x34 read back as 0x1234.
                ret = (ret << 8) | buffer[startIndex + i];
            }
            return ret;
        }
    }
}
