#define USING_UNITY
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Renratix.Util;
using Renratix.Saving.SerializationReflection;

#if USING_UNITY
using UE = UnityEngine;
#endif

namespace Renratix.Saving
{
	/// <summary>
	/// For serializing (saving) values via reflection.
	/// </summary>
	public class ReflectionSerialization
	{
		/// <summary>
		/// For serialization to ISO8601 string format
		/// See http://stackoverflow.com/questions/2241447/making-datetime-serialize-to-iso-8601-in-net-3-5-sp1
		/// </summary>
		internal static readonly string[] Iso8601Format = {
			@"yyyy-MM-dd\THH:mm:ss.FFFFFFF\Z",
			@"yyyy-MM-dd\THH:mm:ss\Z",
			@"yyyy-MM-dd\THH:mm:ssK",
		};

		public delegate object Serializer(object value);
				
		// This maps from type to the deserialization function used to convert primitives to their "special" types. Strings are converted to DateTimes and so forth, since Plists don't natively support these beyond "<date>" for DateTimes/DateTimeOffsets. Raw (non-reflection) serialization may be used sometimes instead.
		internal static Dictionary<Type, Func<object, object>> Deserializers = new Dictionary<Type, Func<object, object>>();

		// This maps from type to the serialization function used to convert "special" types to appropriate Plist "primitives." Strings are converted to DateTimes and so forth, since Plist doesn't natively support these beyond "<date>" for DateTimes/DateTimeOffsets, etc. Raw (non-reflection) serialization may be used sometimes instead.
		internal static Dictionary<Type, Serializer> Serializers = new Dictionary<Type, Serializer>();

		// This should be called to add special serializers that can serialize the given type, since default serialization assumes object has normal properties and will use serialization attributes to find them.
		public static void SetSerializer<T>(Serializer serializer)
		{
			Serializers[typeof(T)] = serializer;
		}

		public static Serializer GetSerializer<T>()
		{
			return Serializers.Get(typeof(T));
		}

		// Sets the deserialization function to use to convert a raw type (from saved representation) to "special" type. Strings are converted to DateTimes and so forth, since Plists don't natively support these beyond "<date>" for DateTimes/DateTimeOffsets, etc. Raw (non-reflection) deserialization may be used sometimes instead.
		public static void SetDeserializer<T>(Func<object, object> deserializer)
		{
			Deserializers[typeof(T)] = deserializer;
		}

		public static Func<object, object> GetDeserializer<T>()
		{
			return Deserializers.Get(typeof(T));
		}

		static ReflectionSerialization()
		{
			// Custom-define serialization functions for "SecureValue" objects, which are full of obfuscated data and cannot be serialized in the default way.
			SetDeserializer<SecureValue>((obj) =>
			{
				// Gets the integer value that was saved for the SecureValue and constructs a SecureValue with it.
				int value = Convert.ToInt32(obj);
				return new SecureValue(value);
			});

			SetSerializer<SecureValue>((obj) =>
			{
				return (int)((SecureValue)obj);
			});
		}

		/// <summary>
		/// Serializes the given object, identifying standard properties and fields on the object that are marked as being to serialize (see DoNotSerialize attribute and SerializationInclusionStrategies). Throws an exception unless ALL required values are defined. (Required values are those not decorated with 'Optional'.)
		/// </summary>
		public static void Serialize(object input, ISerializer serializer)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			if (serializer == null)
			{
				throw new ArgumentNullException("serializer");
			}
			Type inputType = input.GetType();
			if (inputType.FullName == null)
			{
				throw new SerializationException("Types without names cannot be serialized.");
			}

			IDictionary<string, SerializedMember> members = ReflectionInclusionStrategy.Instance.MemberCache[inputType];
			foreach (KeyValuePair<string, SerializedMember> item in members)
			{
				if (item.Value == null)
				{
					continue;
				}

				object value = item.Value.Getter(input);
				if (value != null)
				{
					serializer.AddObject(ReflectionInclusionStrategy.Instance.MapClrMemberNameToPlistFieldName(item.Key), value);
				}
				else if (!item.Value.Optional)
				{
					// Can't leave it as not to serialize unless we want to store values in code. We need a point of truth somewhere, and making it required but allowing it to be uninitialized here is likely to guarantee serialization bugs.
					throw new SerializationException("Required member " + item.Key + " of type " + inputType + " has no value.");
				}
			}
		}

		/// <summary>
		/// Deserializes the serialized members into the given, already constructed instance. Throws an exception if any required members are not defined. (Required values are those not decorated with 'Optional'.)
		/// </summary>
		public static void Deserialize(object constructedInstance, IDeserializer deserializer)
		{
			IDictionary<string, SerializedMember> members = ReflectionInclusionStrategy.Instance.MemberCache[constructedInstance.GetType()];
			foreach (KeyValuePair<string, SerializedMember> member in members)
			{
				object result = deserializer.Deserialize(member.Key, member.Value.Type);
				if (!member.Value.Optional && result == null)
				{
					throw new SerializationException("No serialized value for " + member.Key + " in " + constructedInstance.GetType().Name);
				}
				if (result != null)
				{
					member.Value.Setter(constructedInstance, result);
				}
			}
		}
	}
}
