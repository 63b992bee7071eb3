// Stand-in for MiscUtil.Conversion.EndianBitConverter: the base that src's Big/LittleEndianBitConverter
// fill in with their byte order; it only packs and unpacks integers through their two overrides.
namespace MiscUtil.Conversion
{
	public abstract class EndianBitConverter
	{
		public abstract bool IsLittleEndian();

		public abstract Endianness Endianness { get; }

		protected abstract void CopyBytesImpl(long value, int bytes, byte[] buffer, int index);

		protected abstract long FromBytes(byte[] buffer, int startIndex, int bytesToConvert);

		public byte[] GetBytes(short value)
		{
			byte[] buffer = new byte[2];
			CopyBytesImpl(value, 2, buffer, 0);
			return buffer;
		}

		internal void CopyBytes(long value, int bytes, byte[] buffer, int index)
		{
			CopyBytesImpl(value, bytes, buffer, index);
		}

		internal long ToNumber(byte[] buffer, int startIndex, int bytes)
		{
			return FromBytes(buffer, startIndex, bytes);
		}
	}
}
