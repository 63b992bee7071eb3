/*
 * Converts between integers and little-endian bytes. CopyBytesImpl writes the lowest byte first
 * and shifts the value right by 8 each step, and FromBytes rebuilds the value by reading bytes
 * from last to first.
 */
namespace MiscUtil.Conversion
{
	public sealed class LittleEndianBitConverter : EndianBitConverter
	{
	  public LittleEndianBitConverter()
	  {
	  }

	  public sealed override bool IsLittleEndian()
	  {
		return true;
	  }

	  public sealed override Endianness Endianness
	  {
		  get
		  {
			return Endianness.LittleEndian;
		  }
	  }

	  protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
	  {
		for (int i=0; i < bytes; i++)
		{
		  buffer[i+index] = unchecked((byte)(value & 0xff));
		  value >>= 8;
		}
	  }

	  protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
	  {
		long ret=0;
  
		for (int i=0; i < bytesToConvert; i++)
		{
		  // For the bytes {0x01, 0x02}, the loop takes 0x02 and then 0x01, giving 0x0201.
		  ret = unchecked((ret << 8) | buffer[startIndex+bytesToConvert-1-i]);
		}
		return ret;
	  }
  }
}
