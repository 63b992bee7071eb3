using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Renratix.Util;
using Renratix.Saving.SerializationReflection;

namespace Renratix.Saving
{
	/// <summary>
	/// Reflection serialization helper.
	/// </summary>
	public class ReflectionInclusionStrategy
	{
		/// <summary>
		/// Cache for types and their constructors.
		/// </summary>
		public readonly IDictionary<Type, SerializationReflection.ReflectionUtils.ConstructorDelegate> ConstructorCache;

		/// <summary>
		/// Parameter types for parameterless constructors.
		/// </summary>
		readonly static Type[] EmptyTypes;

		/// <summary>
		/// Arrays are built through their single Int32 length constructor, other types through a
		/// parameterless one.
		/// </summary>
		readonly static Type[] ArrayConstructorParameterTypes;

		static ReflectionInclusionStrategy()
		{
			ReflectionInclusionStrategy.EmptyTypes = new Type[0];
			ReflectionInclusionStrategy.ArrayConstructorParameterTypes = new Type[] { typeof(Int32) };
			// Assigned after the parameter arrays that its constructor factory reads.
			ReflectionInclusionStrategy.Instance = new ReflectionInclusionStrategy();
		}

		protected ReflectionInclusionStrategy()
		{
			// Both caches are filled per type by the factory methods below on lookup.
			ConstructorCache = new ReflectionUtils.ThreadSafeDictionary<Type, ReflectionUtils.ConstructorDelegate>(ContructorDelegateFactory);
			MemberCache = new ReflectionUtils.ThreadSafeDictionary<Type, IDictionary<string, SerializedMember>>(MemberValueFactory);
		}

		public static ReflectionInclusionStrategy Instance { get; private set; }

		ReflectionUtils.ConstructorDelegate ContructorDelegateFactory(Type key)
		{
			return ReflectionUtils.GetConstructor(key, key.IsArray ? ReflectionInclusionStrategy.ArrayConstructorParameterTypes : ReflectionInclusionStrategy.EmptyTypes);
		}

		public string MapClrMemberNameToPlistFieldName(string clrPropertyName)
		{
			return clrPropertyName;
		}

		/// <summary>
		/// Cache for MemberInfo Definitions for types. This allows faster dynamic Reflection.
		/// </summary>
		public readonly IDictionary<Type, IDictionary<string, SerializedMember>> MemberCache;

		private static bool IncludeField(InclusionStrategyLevel defaultInclude, FieldInfo fieldInfo)
		{
			// Checked first, so DoNotSerialize wins over Serialize.
			bool doNotSerialize = fieldInfo.GetCustomAttributes(typeof(DoNotSerializeAttribute), false).Length > 0;

			if (doNotSerialize) return false;

			// Compiler-generated fields are auto-property backing fields; skipping them keeps a
			// member from being saved twice.
			bool anonymous = fieldInfo.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0;

			if (anonymous) return false;

			bool serialize = fieldInfo.GetCustomAttributes(typeof(SerializeAttribute), false).Length > 0;

			// Static and readonly fields are never included, not even with Serialize.
			return (!fieldInfo.IsStatic && !fieldInfo.IsInitOnly && (serialize || (defaultInclude == InclusionStrategyLevel.All || (defaultInclude == InclusionStrategyLevel.Public && fieldInfo.IsPublic))));
		}

		private static bool IncludeProperty(InclusionStrategyLevel defaultInclude, PropertyInfo propertyInfo, MethodInfo getter)
		{
			// A getter and a setter are both required for serialization.
			if (getter == null || !propertyInfo.CanRead || !propertyInfo.CanWrite)
			{
				return false;
			}

			// They MUST be compiler-generated (auto-properties), otherwise, don't bother.
			bool anonymous = getter.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0;
			// Properties with a hand-written getter are skipped even when tagged Serialize.
			if (!anonymous)
			{
				return false;
			}

			// If it is tagged as DoNotSerialize, get outta here.
			bool doNotSerialize = propertyInfo.GetCustomAttributes(typeof(DoNotSerializeAttribute), false).Length > 0;
			if (doNotSerialize) return false;

			bool serialize = propertyInfo.GetCustomAttributes(typeof(SerializeAttribute), false).Length > 0;

			// The Public level looks only at the getter, so a public getter with a private setter
			// still counts.
			return (!getter.IsStatic && (serialize || defaultInclude == InclusionStrategyLevel.All || (defaultInclude == InclusionStrategyLevel.Public && getter.IsPublic)));
		}

		IDictionary<string, SerializedMember> MemberValueFactory(Type type)
		{
			InclusionStrategyLevel incPropsDefaultLevel = InclusionStrategyLevel.All;
			InclusionStrategyLevel incFieldsDefaultLevel = InclusionStrategyLevel.All;

			// If there is an inclusion strategy specified for an object, take it
			object[] objects = type.GetCustomAttributes(typeof(SerializationInclusionStrategyAttribute), false);

			// The attribute is read with inherit false, so a subclass does not take its base
			// class's strategy.
			if (objects.Length > 0)
			{
				SerializationInclusionStrategyAttribute customAttribute = (SerializationInclusionStrategyAttribute)objects[0];
				incPropsDefaultLevel = customAttribute.IncludeProperties;
				incFieldsDefaultLevel = customAttribute.IncludeFields;
			}

			IDictionary<string, SerializedMember> members = new Dictionary<string, SerializedMember>();

			// Properties
			foreach (PropertyInfo property in ReflectionUtils.GetProperties(type))
			{
				MethodInfo getter = property.GetGetMethod(true);
				if (IncludeProperty(incPropsDefaultLevel, property, getter))
				{
					// There is no accessible mechanism to alter the mapping between property name and field name, so this doesn't actually do anything at all.
					members[MapClrMemberNameToPlistFieldName(property.Name)] = new SerializedMember(property);
				}
			}

			// Fields
			foreach (FieldInfo field in ReflectionUtils.GetFields(type))
			{
				// Fields are added after properties, so a field sharing a property's name replaces
				// it.
				if (IncludeField(incFieldsDefaultLevel, field))
				{
					// There is no accessible mechanism to alter the mapping between property name and field name, so this doesn't actually do anything at all.
					members[MapClrMemberNameToPlistFieldName(field.Name)] = new SerializedMember(field);
				}
			}

			return members;
		}
	}
}
