using System;

namespace Renratix.Util
{
	/// <summary>
	/// Tells translators when and where a translatable text field is shown. Only read by tools,
	/// so the description is not kept at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TranslationDescAttribute : Attribute
	{
		public TranslationDescAttribute(string description)
		{
		}
	}
}
