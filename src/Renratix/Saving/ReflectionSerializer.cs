using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using Renratix.Saving.SerializationReflection;

using Renratix.Util;

using UE = UnityEngine;

namespace Renratix.Saving
{
	public class ReflectionSerializer : ISerializer
	{
		/// <summary>
		/// AddObject uses Add, so adding the same key twice throws ArgumentException.
		/// </summary>
		Dictionary<string, object> values = new Dictionary<string, object>();

		public ReflectionSerializer()
		{
		}

		public void AddObject(string key, object value)
		{
			values.Add(key, ConvertObject(value));
		}

		public static string SerializeToJSON(object root)
		{
			return JsonExtensions.ToJson(SerializeToDictionary(root));
		}

		public static Dictionary<string, object> SerializeToDictionary(object root)
		{
			// Only values that convert to a dictionary can be roots; strings, numbers, lists, and
			// types whose custom serializer returns a primitive (SecureValue gives an int) throw.
			object converted = ConvertObject(root);
			var dictionary = converted as Dictionary<string, object>;
			if (dictionary == null)
			{
				throw new SerializationException("Can't serialize " + root + "; not an object.");
			}
			return dictionary;
		}

		/// <summary>
		/// Convert any special objects to their normal serializable values. This is done when the serialization function cannot natively serialize an object or when something must be converted in a different way, in the hopes that it helps.
		/// </summary>
		private static object ConvertObject(object value)
		{
			if (value != null)
			{
				// Check for a custom serializer registered for this exact type.
				// Custom serializer would be something important for (like SecureValues) that does not round-trip serialize nor even serialize into the same type, or something that can only be serialized through JSON, etc.
				Type type = value.GetType();
				ReflectionSerialization.Serializer serializer;
				// Exact type match only; subclasses of a registered type do not use its
				// serializer.
				if (ReflectionSerialization.Serializers.TryGetValue(type, out serializer))
				{
					// This type has a special serializer. Use it!!
					return serializer(value);
				}
			}

			// Types deriving from ReflectionSerializable serialize themselves.
			if (value is ReflectionSerializable)
			{
				var serializer = new ReflectionSerializer();
				((ReflectionSerializable)value).Serialize(serializer);
				return serializer.values;
			}

			if (value is DateTime)
			{
				// Unspecified times are taken as UTC, not local, so they are saved without a
				// shift.
				if (((DateTime)value).Kind == DateTimeKind.Unspecified)
				{
					value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
				}
				// Saved in UTC so the loader's AssumeUniversal parse restores the same instant.
				return ((DateTime)value).ToUniversalTime().ToString(ReflectionSerialization.Iso8601Format[0], CultureInfo.InvariantCulture);
			}

			// byte[] is checked before IEnumerable so it stays one value instead of a list of
			// numbers.
			if (value == null || value is String || value is byte[] || value.GetType().IsPrimitive)
			{
				return value;
			}
			else if (value is IDictionary)
			{
				// Dictionaries are enumerable too, so this test must come before the IEnumerable
				// one.
				return ConvertDictionary((IDictionary)value);
			}
			else if (value is IEnumerable)
			{
				return ConvertList((IEnumerable)value);
			}
			else if (value is DateTimeOffset)
			{
				return ((DateTimeOffset)value).ToUniversalTime().ToString(ReflectionSerialization.Iso8601Format[0], CultureInfo.InvariantCulture);
			}
			else if (value is Guid)
			{
				return ((Guid)value).ToString("D");
			}
			else if (value is Uri)
			{
				return ((Uri)value).ToString();
			}
			else if (value is Enum)
			{
				return SerializeEnum((Enum)value);
			}

			{
				// Anything else is treated as a plain object and saved member by member, throwing
				// for required null members.
				var serializer = new ReflectionSerializer();
				ReflectionSerialization.Serialize(value, serializer);
				return serializer.values;
			}
		}

		/// <summary>
		/// Converts a dictionary into serializable form.
		/// </summary>
		private static object ConvertDictionary(IDictionary dict)
		{
			var genericTypes = dict.GetType().GetGenericArguments();

			// Dictionaries with non-string keys are stored as lists of Key/Value entries.
			if (genericTypes.Length >= 2 && genericTypes[0] != typeof(string))
			{
				var list = new List<object>();
				foreach (object key in dict.Keys)
				{
					var d = new Dictionary<string, object>() { { "Key", key }, { "Value", dict[key] } };
					list.Add(ConvertObject(d));
				}
				return list;
			}
			else
			{
				var d = new Dictionary<string, object>();
				foreach (object key in dict.Keys)
				{
					// Non-generic dictionaries also land here, with keys stored as their ToString
					// text.
					d[key.ToString()] = ConvertObject(dict[key]);
				}
				return d;
			}
		}

		private static object ConvertList(IEnumerable list)
		{
			var res = new List<object>();
			foreach (object it in list)
			{
				res.Add(ConvertObject(it));
			}
			return res;
		}

		private static object SerializeEnum(Enum p)
		{
			// Enums whose value falls outside Int32 range make Convert.ToInt32 throw.
			return Convert.ToInt32(p, CultureInfo.InvariantCulture);
		}
	}
}
