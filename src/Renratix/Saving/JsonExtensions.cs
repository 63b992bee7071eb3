/*
 * Writes a value as compact JSON by recursing through one shared StringBuilder and testing each
 * value's type in a fixed order. Strings are tested before IEnumerable, and dictionaries before
 * lists, because both also enumerate.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Renratix.Util;

namespace Renratix.Saving
{
	/// <summary>
	/// Writes plain values (dictionaries, lists, strings, numbers, bools, null, SecureValue as its
	/// int) as compact JSON text that JSONObject.Parse reads back.
	/// </summary>
	public static class JsonExtensions
	{
		public static string ToJson(this object value)
		{
			StringBuilder builder = new StringBuilder();
			Write(builder, value);
			return builder.ToString();
		}

		static void Write(StringBuilder builder, object value)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else if (value is string)
			{
				builder.Append('"').Append(JSONValue.EscapeIllegalStringCharacters((string)value)).Append('"');
			}
			else if (value is bool)
			{
				builder.Append((bool)value ? "true" : "false");
			}
			else if (value is SecureValue)
			{
				// A SecureValue is written through its int conversion, so it appears as a plain
				// number.
				builder.Append(((int)(SecureValue)value).ToString(CultureInfo.InvariantCulture));
			}
			else if (value is IDictionary)
			{
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					// Every key is converted to a quoted string, so a key of 5 is written as "5".
					Write(builder, entry.Key.ToString());
					builder.Append(':');
					Write(builder, entry.Value);
				}
				builder.Append('}');
			}
			else if (value is IEnumerable)
			{
				builder.Append('[');
				bool first = true;
				foreach (object item in (IEnumerable)value)
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					Write(builder, item);
				}
				builder.Append(']');
			}
			else if (value is double || value is float)
			{
				// A float is widened to double first, so 0.1f is written as 0.10000000149011612.
				builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			}
			else
			{
				// Invariant culture keeps the decimal point, so 1.5m is written as 1.5.
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}
	}
}
