// Stand-in for MiscUtil.Conversion.Endianness: the two byte orders.
namespace MiscUtil.Conversion
{
	public enum Endianness
	{
		LittleEndian,
		BigEndian
	}
}
