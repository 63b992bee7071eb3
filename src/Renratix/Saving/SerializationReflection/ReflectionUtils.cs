using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Renratix.Saving.SerializationReflection
{
	/// <summary>
	/// Reflection helpers for the reflection serializer: member lookup, accessor and constructor
	/// delegates, and collection type tests.
	/// </summary>
	public static class ReflectionUtils
	{
		public delegate object GetDelegate(object source);
		public delegate void SetDelegate(object source, object value);
		public delegate object ConstructorDelegate(params object[] args);

		public static readonly Type[] EmptyTypes = new Type[0];
		public static readonly object[] EmptyObjects = new object[0];

		const BindingFlags DeclaredMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Fields of the type and of all its base classes, base classes first. Private fields of a
		/// base class are only visible on the class that declares them.
		/// </summary>
		public static IEnumerable<FieldInfo> GetFields(Type type)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				fields.InsertRange(0, t.GetFields(DeclaredMembers));
			}
			return fields;
		}

		/// <summary>
		/// Properties of the type and of all its base classes, base classes first, each taken from
		/// its declaring class so that private setters are found.
		/// </summary>
		public static IEnumerable<PropertyInfo> GetProperties(Type type)
		{
			List<PropertyInfo> properties = new List<PropertyInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				properties.InsertRange(0, t.GetProperties(DeclaredMembers));
			}
			return properties;
		}

		/// <summary>
		/// A constructor of any visibility taking exactly the given types, or null when there is
		/// none (interfaces, abstract classes).
		/// </summary>
		public static ConstructorDelegate GetConstructor(Type type, params Type[] argTypes)
		{
			if (type.IsAbstract)
			{
				return null;
			}
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argTypes, null);
			if (constructor == null)
			{
				return null;
			}
			return delegate(object[] args)
			{
				return constructor.Invoke(args);
			};
		}

		public static GetDelegate GetGetMethod(PropertyInfo propertyInfo)
		{
			MethodInfo getter = propertyInfo.GetGetMethod(true);
			return delegate(object source)
			{
				return getter.Invoke(source, EmptyObjects);
			};
		}

		public static SetDelegate GetSetMethod(PropertyInfo propertyInfo)
		{
			MethodInfo setter = propertyInfo.GetSetMethod(true);
			return delegate(object source, object value)
			{
				setter.Invoke(source, new object[] { value });
			};
		}

		public static bool IsNullableType(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
		}

		public static object ToNullableType(object obj, Type nullableType)
		{
			return obj == null ? null : Convert.ChangeType(obj, Nullable.GetUnderlyingType(nullableType), CultureInfo.InvariantCulture);
		}

		public static bool IsTypeDictionary(Type type)
		{
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				return true;
			}
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>);
		}

		/// <summary>
		/// True for IList&lt;T&gt;, ICollection&lt;T&gt; and IEnumerable&lt;T&gt; themselves.
		/// </summary>
		public static bool IsTypeGenericeCollectionInterface(Type type)
		{
			if (!type.IsGenericType)
			{
				return false;
			}
			Type definition = type.GetGenericTypeDefinition();
			return definition == typeof(IList<>) || definition == typeof(ICollection<>) || definition == typeof(IEnumerable<>);
		}

		/// <summary>
		/// The T of an IList&lt;T&gt; the type implements, else its first generic argument.
		/// </summary>
		public static Type GetGenericListElementType(Type type)
		{
			Type element = GetImplementedArgument(type, typeof(IList<>));
			return element ?? type.GetGenericArguments()[0];
		}

		/// <summary>
		/// The T of an ICollection&lt;T&gt; the type implements, or null.
		/// </summary>
		public static Type GetGenericCollectionElementType(Type type)
		{
			return GetImplementedArgument(type, typeof(ICollection<>));
		}

		static Type GetImplementedArgument(Type type, Type genericInterface)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface)
			{
				return type.GetGenericArguments()[0];
			}
			foreach (Type implemented in type.GetInterfaces())
			{
				if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == genericInterface)
				{
					return implemented.GetGenericArguments()[0];
				}
			}
			return null;
		}

		/// <summary>
		/// Indexing a missing key creates its value through the factory and keeps it; every other
		/// member is the plain dictionary's.
		/// </summary>
		public class ThreadSafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
		{
			readonly Func<TKey, TValue> valueFactory;

			public ThreadSafeDictionary(Func<TKey, TValue> valueFactory)
			{
				this.valueFactory = valueFactory;
			}

			TValue IDictionary<TKey, TValue>.this[TKey key]
			{
				get
				{
					lock (this)
					{
						TValue value;
						if (!TryGetValue(key, out value))
						{
							value = valueFactory(key);
							this[key] = value;
						}
						return value;
					}
				}
				set
				{
					lock (this)
					{
						this[key] = value;
					}
				}
			}
		}
	}
}
