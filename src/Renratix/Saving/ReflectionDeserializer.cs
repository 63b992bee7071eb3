/*
 * Turns a string-keyed dictionary of loaded values, such as parsed JSON, back into typed objects.
 * Deserialize looks up one key and passes the raw value to DeserializeObject. DeserializeObject
 * dispatches on the target type and on the raw value's runtime shape: registered custom
 * deserializers come first, then strings, then numbers, then nested dictionaries, then lists. Each
 * nested object gets a fresh ReflectionDeserializer over its own sub-dictionary, so
 * ReflectionSerialization.Deserialize can call back into Deserialize once per member. Constructors
 * come from ReflectionInclusionStrategy.Instance.ConstructorCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using Renratix.Saving.SerializationReflection;

using Renratix.Util;
using UE = UnityEngine;

namespace Renratix.Saving
{
	/// <summary>
	/// Deserialize a series of value mappings back into their original structure.
	/// </summary>
	public class ReflectionDeserializer : IDeserializer
	{
		/// <summary>
		/// Holds the mapping for one object level, keyed by member name; the constructor stores the
		/// caller's dictionary itself rather than a copy.
		/// </summary>
		IDictionary<string, object> values;

		public ReflectionDeserializer(IDictionary<string, object> dictionary)
		{
			this.values = dictionary;
		}

		public object Deserialize(string key, Type type)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			// Get the value for the given key, if it exists.
			object value;
			// A missing key leaves value null, so DeserializeObject returns null, or Guid.Empty
			// for Guid; ReflectionSerialization.Deserialize treats null as an absent member.
			values.TryGetValue(key, out value);

			// Deserialize the object we find is assigned to the given key, which will be returned.
			return DeserializeObject(value, type);
		}

		/// <summary>
		/// Additional data helpers.
		/// </summary>
		public static T DeserializeFromJSON<T>(string json)
		{
			Dictionary<string, object> newDictionaryLoaded;

			{
				JSONObject obj = JSONObject.Parse(json);
				newDictionaryLoaded = obj.ToDictionary();
			}

			ReflectionDeserializer deserializer = new ReflectionDeserializer(newDictionaryLoaded);
			// The whole parsed dictionary is deserialized as the root value, so T must be a
			// dictionary type, object, or a constructible class or struct.
			return (T)deserializer.DeserializeObject(newDictionaryLoaded, typeof(T));
		}

		/// <summary>
		/// Deserializes the object.
		/// </summary>
		private object DeserializeObject(object value, Type type)
		{
			// Forces the target type's static constructor to run first, so any entries it
			// registers in Deserializers exist before the lookup below.
			RuntimeHelpers.RunClassConstructor(type.TypeHandle);

			// Check for custom deserialization functions. This is how we do SecureValue, for instance, which cannot be serialized with default code.
			Func<object, object> deserializer;
			// Custom deserializers receive the raw value unchanged, including null for a missing
			// key.
			if (ReflectionSerialization.Deserializers.TryGetValue(type, out deserializer))
			{
				// Converts the raw loaded value into the special type, which simple cast conversion would not handle correctly.
				return deserializer(value);
			}

			string stringValue = value as string;
			// This check comes before the null check, so a missing or empty Guid becomes
			// Guid.Empty instead of null.
			if (type == typeof(Guid) && String.IsNullOrEmpty(stringValue))
			{
				return Guid.Empty;
			}
			if (value == null)
			{
				return null;
			}
			// Collections are excluded so that a loaded list or dictionary is always rebuilt into
			// the requested type, even when its runtime type already matches.
			if (!typeof(ICollection).IsAssignableFrom(type)
				&& value.GetType() == type)
			{
				return value;
			}

			object returnValue = null;
			if (stringValue != null)
			{
				if (stringValue.Length > 0)
				{
					if (type == typeof(DateTime) || ReflectionUtils.IsNullableType(type) && Nullable.GetUnderlyingType(type) == typeof(DateTime))
					{
						// With AssumeUniversal and AdjustToUniversal, a time written without a
						// zone is read as UTC, and the result is returned in UTC.
						return DateTime.ParseExact(stringValue, ReflectionSerialization.Iso8601Format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
					}
					if (type == typeof(DateTimeOffset) || ReflectionUtils.IsNullableType(type) && Nullable.GetUnderlyingType(type) == typeof(DateTimeOffset))
					{
						return DateTimeOffset.ParseExact(stringValue, ReflectionSerialization.Iso8601Format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
					}
					if (type == typeof(Guid) || ReflectionUtils.IsNullableType(type) && Nullable.GetUnderlyingType(type) == typeof(Guid))
					{
						return new Guid(stringValue);
					}
					// Any other non-empty string goes through Convert.ChangeType with the
					// invariant culture, so "3.5" for float gives 3.5f.
					return Convert.ChangeType(stringValue, type, CultureInfo.InvariantCulture);
				}

				// Empty strings
				if (type == typeof(Guid))
				{
					returnValue = Guid.Empty;
				}
				else if (ReflectionUtils.IsNullableType(type) && Nullable.GetUnderlyingType(type) == typeof(Guid))
				{
					returnValue = null;
				}
				else
				{
					returnValue = stringValue;
				}

				// Guid stuff insane.
				if (!ReflectionUtils.IsNullableType(type) && Nullable.GetUnderlyingType(type) == typeof(Guid))
				{
					return stringValue;
				}
			}
			else if (value is bool)
			{
				// A loaded bool is returned as-is, whatever the target type.
				return value;
			}

			// Loaded numbers arrive as long, double or ulong; a number whose type already matches
			// is returned directly.
			bool valueIsLong = value is Int64;
			bool valueIsDouble = value is double;
			bool valueIsULong = value is UInt64;
			if (valueIsLong && type == typeof(long) || valueIsDouble && type == typeof(double) || (valueIsULong && type == typeof(ulong)))
			{
				return value;
			}
			if ((valueIsDouble && type != typeof(double)) || (valueIsLong && type != typeof(long)) || (valueIsULong && type != typeof(ulong)))
			{
				// For example, long 7 with target int gives 7 through Convert.ChangeType. Enums go
				// through Convert.ToInt32, which throws OverflowException when a long lies outside
				// the int range.
				if (type.IsPrimitive)
				{
					returnValue = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				}
				else if (type.IsEnum)
				{
					returnValue = Enum.ToObject(type, Convert.ToInt32(value));
				}
				else
				{
					// Other non-primitive targets keep the raw number, which then reaches the
					// Nullable handling at the end.
					returnValue = value;
				}
			}
			else
			{
				IDictionary<string, object> objects = value as IDictionary<string, object>;
				if (objects != null)
				{
					if (ReflectionUtils.IsTypeDictionary(type))
					{
						Type[] types = type.GetGenericArguments();
						Type keyType = types[0];
						Type valueType = types[1];

						// A Dictionary<,> is always built. Its keys stay as the loaded strings,
						// matching the serializer, which writes this object form only for
						// string-keyed dictionaries.
						Type genericType = typeof(Dictionary<,>).MakeGenericType(new Type[] { keyType, valueType });
						IDictionary dict = (IDictionary)ReflectionInclusionStrategy.Instance.ConstructorCache[genericType]();

						foreach (KeyValuePair<string, object> kvp in objects)
						{
							object val = DeserializeObject(kvp.Value, valueType);
							dict.Add(kvp.Key, val);
						}
						returnValue = dict;
					}
					else if (type == typeof(object))
					{
						returnValue = value;
					}
					else
					{
						// Structs are created with Activator; classes need a cached parameterless
						// constructor, and a null cache entry means none was found.
						if (type.IsValueType)
						{
							returnValue = Activator.CreateInstance(type);
						}
						else
						{
							if (ReflectionInclusionStrategy.Instance.ConstructorCache[type] == null)
							{
								throw new MissingMethodException(type.ToString(), ".ctor");
							}
							returnValue = ReflectionInclusionStrategy.Instance.ConstructorCache[type]();
						}

						ReflectionDeserializer objectDeserializer = new ReflectionDeserializer(objects);
						// Types deriving from ReflectionSerializable may override Deserialize;
						// other types are filled member by member through reflection. A struct is
						// filled in its boxed copy, which is the value returned.
						if (returnValue is ReflectionSerializable)
						{
							((ReflectionSerializable)returnValue).Deserialize(objectDeserializer);
						}
						else
						{
							ReflectionSerialization.Deserialize(returnValue, objectDeserializer);
						}
					}
				}
				else if (value is IList<object>)
				{
					IList<object> list = (IList<object>)value;
					IList collection = null;

					if (type.IsArray)
					{
						// For array types the cached constructor takes the length, so elements can
						// be assigned by index.
						collection = (IList)ReflectionInclusionStrategy.Instance.ConstructorCache[type](list.Count);
						int index = 0;
						foreach (object val in list)
						{
							collection[index++] = DeserializeObject(val, type.GetElementType());
						}
					}
					else if (ReflectionUtils.IsTypeGenericeCollectionInterface(type) || typeof(IList).IsAssignableFrom(type))
					{
						Type valueType = ReflectionUtils.GetGenericListElementType(type);
						// Interfaces such as IList<T> have no constructor of their own, so the
						// code falls back to List<T> of the element type.
						collection = (IList)(ReflectionInclusionStrategy.Instance.ConstructorCache[type] ?? ReflectionInclusionStrategy.Instance.ConstructorCache[typeof(List<>).MakeGenericType(valueType)])();

						foreach (object val in list)
						{
							collection.Add(DeserializeObject(val, valueType));
						}
					}
					returnValue = collection;
					// Dictionaries with non-string keys arrive as a list of Key/Value entries, as
					// ConvertDictionary writes them; entries that are not dictionaries are
					// skipped.
					if (returnValue == null && ReflectionUtils.IsTypeDictionary(type))
					{
						Type[] types = type.GetGenericArguments();
						Type keyType = types[0];
						Type valueType = types[1];

						Type genericType = typeof(Dictionary<,>).MakeGenericType(new Type[] { keyType, valueType });
						IDictionary dict = (IDictionary)ReflectionInclusionStrategy.Instance.ConstructorCache[genericType]();

						foreach (object val in list)
						{
							IDictionary dictionary = val as IDictionary;
							if (dictionary != null)
							{
								object key = DeserializeObject(dictionary["Key"], keyType);
								object val2 = DeserializeObject(dictionary["Value"], valueType);
								dict.Add(key, val2);
							}
						}
						returnValue = dict;
					}
					if (returnValue == null)
					{
						// As a last resort, any collection with a constructor and an Add(T)
						// method, such as HashSet<T>, is filled one element at a time; otherwise
						// the result stays null.
						Type genericCollectionElementType = ReflectionUtils.GetGenericCollectionElementType(type);
						if (genericCollectionElementType != null)
						{
							ReflectionUtils.ConstructorDelegate constructor = ReflectionInclusionStrategy.Instance.ConstructorCache[type];
							if (constructor != null)
							{
								object instance = constructor();
								MethodInfo method = type.GetMethod("Add", new Type[] { genericCollectionElementType });
								foreach (object val in list)
								{
									method.Invoke(instance, new object[] { DeserializeObject(val, genericCollectionElementType) });
								}
								returnValue = instance;
							}
						}
					}
				}
				// Dictionary, list and empty-string results return here, so only the number path
				// reaches the Nullable wrapping below.
				return returnValue;
			}

			if (ReflectionUtils.IsNullableType(type))
			{
				return ReflectionUtils.ToNullableType(returnValue, type);
			}
			return returnValue;
		}
	}
}
