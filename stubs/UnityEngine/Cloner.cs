// Stand-in for the engine's Object.Instantiate (internal): a GameObject tree is copied with its components;
// script fields are copied as the engine serializes them (public or [SerializeField], of serializable types;
// lists, arrays and [Serializable] classes copied deeply), engine components copy all their data, and every
// reference to an object of the original tree is remapped to its copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, bool setPose, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component)
				source = ((Component)original).gameObject;
			if ((object)source == null)
			{
				// A shallow field-by-field copy: every field, serialized or not, is copied as is
				// and any object it references stays shared, whereas Unity builds the copy through
				// serialization.
				Object copy = (Object)memberwiseClone.Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(source, null, map);
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component)
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
			}
			root.name = source.name + "(Clone)";
			if (setPose)
			{
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			root.SetActive(source.m_ActiveSelf);
			object result;
			map.TryGetValue(original, out result);
			return (Object)result;
		}

		// Copies the objects and their components, the copy's root inactive until everything is filled in.
		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			go.m_ActiveSelf = parent != null && source.m_ActiveSelf;
			go.layer = source.layer;
			go.tag = source.tag;
			map[source] = go;
			Transform st = source.transform;
			Transform t = st is RectTransform ? go.transform.ToRectTransform() : go.transform;
			map[st] = t;
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			for (int i = 1; i < source.m_Components.Count; i++)
			{
				Component sc = source.m_Components[i];
				Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
				c.m_GameObject = go;
				go.m_Components.Add(c);
				map[sc] = c;
				if (sc is Behaviour)
					((Behaviour)c).enabled = ((Behaviour)sc).enabled;
			}
			foreach (Transform child in st.m_Children)
				CopyTree(child.m_GameObject, t, map);
			return go;
		}

		static void CopyFields(Component source, Component copy, Dictionary<object, object> map)
		{
			for (Type type = source.GetType(); type != typeof(Transform) && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
			{
				bool engineType = type.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in type.GetFields(Fields))
				{
					if (engineType)
						f.SetValue(copy, CopyEngineValue(f.GetValue(source), map));
					else if (IsSerialized(f))
						f.SetValue(copy, CopyValue(f.GetValue(source), map, 0));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), false).Length == 0)
				return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			// A list or array whose elements are themselves lists or arrays passes this test,
			// whereas Unity serializes no nested containers.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly)
				return true;
			if (t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly)
				return false;
			return t.IsSerializable;
		}

		// A serialized script value: references into the tree remapped, collections and plain classes copied.
		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
				return value;
			if (value is Object)
			{
				object mapped;
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			if (value is Array)
			{
				Array a = (Array)value;
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return copy;
			}
			if (value is IList)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, map, depth));
				return copy;
			}
			// A serialized struct comes back unchanged, so a reference inside it to an object of
			// the tree still points at the original, whereas Unity remaps it; past depth 7 a plain
			// object is shared rather than copied, where Unity copies serialized plain classes by
			// value.
			if (value.GetType().IsValueType || depth >= 7)
				return value;
			bool constructed = value.GetType().GetConstructor(Fields, null, Type.EmptyTypes, null) != null;
			object plain = constructed ? Activator.CreateInstance(value.GetType(), true) : RuntimeHelpers.GetUninitializedObject(value.GetType());
			for (Type type = value.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(Fields))
				{
					if (IsSerialized(f))
						f.SetValue(plain, CopyValue(f.GetValue(value), map, depth + 1));
					else if (!constructed)
						f.SetValue(plain, f.GetValue(value));
				}
			}
			return plain;
		}

		// A field of an engine component: references remapped, arrays, lists and dictionaries copied.
		static object CopyEngineValue(object value, Dictionary<object, object> map)
		{
			object mapped;
			if (value is Object)
				return map.TryGetValue(value, out mapped) ? mapped : value;
			if (value is Array)
			{
				Array copy = (Array)((Array)value).Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(CopyEngineValue(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value)
					copy.Add(CopyEngineValue(item, map));
				return copy;
			}
			if (value is IDictionary && value.GetType().IsGenericType)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(value.GetType());
				foreach (DictionaryEntry e in (IDictionary)value)
					copy[e.Key] = CopyEngineValue(e.Value, map);
				return copy;
			}
			return value;
		}
	}
}
