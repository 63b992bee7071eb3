using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Renratix.Util;
using Renratix.Saving.SerializationReflection;

using UE = UnityEngine;

namespace Renratix.Saving
{
	/// <summary>
	/// Specifies what level of properties we are willing to serialize, for the type that applies and has this attached.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class SerializationInclusionStrategyAttribute : Attribute
	{
		/// <summary>
		/// Both levels default to All, the same as having no attribute, so the bare attribute
		/// changes nothing until a level is narrowed.
		/// </summary>
		public SerializationInclusionStrategyAttribute(InclusionStrategyLevel includeProperties = InclusionStrategyLevel.All, InclusionStrategyLevel includeFields = InclusionStrategyLevel.All)
		{
			this.IncludeFields = includeFields;
			this.IncludeProperties = includeProperties;
		}

		public InclusionStrategyLevel IncludeFields { get; set; }
		public InclusionStrategyLevel IncludeProperties { get; set; }
	}

	/// <summary>
	/// Specifies that a field or property should be serialized. By default, all fields and auto-properties are serialized, and you must explicitly set SerializationInclusionStrategyAttribute to change that behavior.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializeAttribute : Attribute
	{
	}

	/// <summary>
	/// Specifies that a field or property should NOT be serialized. By default, all fields and auto-properties are serialized, and you must explicitly set SerializationInclusionStrategyAttribute to change that behavior.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DoNotSerializeAttribute : Attribute
	{
	}

	/// <summary>
	/// Specifies that a field or property should not be differentiated against any other ReflectionSerializable type when determining differences. This does NOT tag it to not be serialized, nor for validity, just that it is never noted as different from anything, even if the values are not equal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class IgnoreDifferencesAttribute : Attribute
	{
	}

	/// <summary>
	/// Specifies that a field or property is trivial when matched to the given value. If the item matches as defined, it will not be serialized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class TrivialValueAttribute : Attribute
	{
		public object Value { get; private set; }

		public TrivialValueAttribute(object trivialValue)
		{
			this.Value = trivialValue;
		}
	}

	/// <summary>
	/// Specifies that a value that would normally be considered a nontrivial value to serialize should be included anyway. This is mostly intended for the purpose of overriding some base implementation that would normally cause nontrivial reporting to avoid having to reimplement.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class IgnoreNonTrivialValueAttribute : Attribute
	{
	}

	/// <summary>
	/// Specifies that a field or property is optional when serializing or deserializing. If an optional member is not serializable (or deserializable), the member will not be serialized, but no errors will be thrown. The default behavior is that AN EXCEPTION IS THROWN IF THE MEMBER IS NOT SERIALIZABLE.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class OptionalAttribute : Attribute
	{
	}

	/// <summary>
	/// Specifies that a dictionary or array can contain null entries. Null entries are not permitted by default in serializable containers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class AllowNullEntriesAttribute : Attribute
	{
	}

	/// <summary>
	/// Specifies that a certain field or property should not be collected during difference-detection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DoNotCollectDifferencesAttribute : Attribute
	{
	}

	/// <summary>
	/// Reflection serialization helper.
	/// </summary>
	public class ReflectionSerializable
	{
		/// <summary>
		/// One log for the whole process, shared by every instance and thread; messages pile up
		/// across Validate calls until ClearValidationLog resets it.
		/// </summary>
		private static string validationLog;

		/// <summary>
		/// Returns any validation failures that occurred, or if none, String.Empty.
		/// </summary>
		public static string ValidationLog
		{
			// Callers never get null here, even before any failure or right after
			// ClearValidationLog.
			get { return validationLog ?? String.Empty; }
		}

		/// <summary>
		/// Used by Validate to add some log info about a validation failure.
		/// </summary>
		public static void AddValidationLog(string message)
		{
			// Every message also reaches the Unity console, even if the log is cleared later.
			UE.Debug.Log(message);
			// Null and empty both count as an empty log, so the first message has no leading
			// separator: "A" then "B" gives "A; B".
			if (String.IsNullOrEmpty(validationLog))
			{
				validationLog = message;
			}
			else
			{
				validationLog += "; " + message;
			}
		}

		/// <summary>
		/// Clears any validation log failures (called presumably after control flow uses and acts on the log data).
		/// </summary>
		public static void ClearValidationLog()
		{
			validationLog = null;
		}

		/// <summary>
		/// Returns whether the given object differs semantically from self.
		/// </summary>
		public virtual bool DiffersFrom(ReflectionSerializable other)
		{
			// If either is null or they aren't exactly the same type, return an invalid diff.
			if (other == null || !this.GetType().Equals(other.GetType()))
			{
				// Exact type match is required because the same cached getters are applied to both
				// objects below; a base and a derived instance always count as different.
				return true;
			}

			Type type = this.GetType();
			IDictionary<string, SerializedMember> mems = ReflectionInclusionStrategy.Instance.MemberCache[type];
			foreach (KeyValuePair<string, SerializedMember> mem in mems)
			{
				// IgnoreDifferences members are skipped only by this check; they are still
				// serialized and validated.
				if (!mem.Value.IgnoreDifferences)
				{
					object val = mem.Value.Getter(this);
					object otherVal = mem.Value.Getter(other);
					if (mem.Value.DiffersFrom(val, otherVal))
					{
						// At this level, member val1 (this.type) does not match member val2 (otherVal.type) so this fails.
						return true;
					}
				}
			}

			// A type with no serialized members never differs from another instance of itself.
			return false;
		}

		/// <summary>
		/// Returns whether any member value in self's defined type (and/or overridden defined type) is a non-trivial value.
		/// </summary>
		public virtual bool HasNontrivialData()
		{
			// Get the defined IncludeStrategy of 'this' 
			IDictionary<string, SerializedMember> mems = ReflectionInclusionStrategy.Instance.MemberCache[this.GetType()];

			// Iterate over all stored fields/properties for the type and check whether the value in 'this' is trivial.
			foreach (KeyValuePair<string, SerializedMember> mem in mems)
			{
				// If it's non-trivial, just say it different already (unless explicitly forced to say it's trivial...)
				if (!mem.Value.AlwaysTrivial && !mem.Value.IsTrivial(mem.Value.Getter(this)))
				{
					// At least one member is non-trivial!!
					return true;
				}
			}

			// A type with no serialized members always reports only trivial data.
			return false;
		}

		/// <summary>
		/// Returns whether this IReflectionSerializable is totally valid. The base version checks all fields and properties and checks each for validity.
		/// </summary>
		public virtual bool Validate()
		{
			// Get the defined IncludeStrategy of 'this' 
			IDictionary<string, SerializedMember> mems = ReflectionInclusionStrategy.Instance.MemberCache[this.GetType()];

			// Iterate over all stored fields/properties for the type and validate the value in 'this'.
			// If we fail to match here, stop and indicate so now:
			foreach (KeyValuePair<string, SerializedMember> mem in mems)
			{
				// Stops at the first invalid member, so each call logs at most one failure.
				if (!mem.Value.Validate(mem.Value.Getter(this)))
				{
					AddValidationLog("Validation failed for member " + mem.Key + " of " + this.GetType().Name);
					return false;
				}
			}
			// Also true for a type with no serialized members.
			return true;
		}

		/// <summary>
		/// Called on one's self. Compares self with other (that,) and collects any attributed fields' and properties' values that differ. The name of the member is the member's Name (field or property).
		/// </summary>
		public virtual void CollectDifferences(ReflectionSerializable original, List<Difference> differences, string prefix, CollectDifferencesContext context)
		{
			// Get the defined IncludeStrategy of 'this' 
			IDictionary<string, SerializedMember> mems = ReflectionInclusionStrategy.Instance.MemberCache[this.GetType()];
			// original is read with this type's getters and is not null-checked, so it must be a
			// non-null instance of this type; no IgnoreDifferences filter is applied at this
			// level.
			foreach (KeyValuePair<string, SerializedMember> mem in mems)
			{
				mem.Value.CollectDifferences(mem.Value.Getter(this), mem.Value.Getter(original), differences, prefix, mem.Key, context);
			}
		}

		/// <summary>
		/// Serializes this object (bound to some saver type via a proper "AddObject" method, for example). Optional members without a value are not serialized.
		/// </summary>
		public virtual void Serialize(ISerializer serializer)
		{
			// Throws SerializationException when a required (non-Optional) member is null; null
			// optional members are left out.
			ReflectionSerialization.Serialize(this, serializer);
		}

		/// <summary>
		/// Does the same as serialization, but with an IDeserializer.
		/// </summary>
		public virtual void Deserialize(IDeserializer deserializer)
		{
			// Members are set into this existing instance one by one; a missing required member
			// throws partway, leaving earlier members already assigned.
			ReflectionSerialization.Deserialize(this, deserializer);
		}
	}
}
