using System;

namespace Renratix.Util
{
	/// <summary>
	/// Marks an int field as a set of flags of the given enum, for the inspector.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class BitMaskAttribute : Attribute
	{
		private Type enumType;

		public BitMaskAttribute(Type enumType)
		{
			this.enumType = enumType;
		}
	}
}
