// Stand-in for UnityEngine.Object: base of every engine object, with Unity's destroyed-equals-null rule,
// deferred Destroy, DontDestroyOnLoad, Instantiate (deep copy of a GameObject tree) and FindObjectOfType(s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool m_Destroyed;

		public Object()
		{
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		public HideFlags hideFlags { get; set; }

		internal virtual string GetName() { return m_Name; }

		internal virtual void SetName(string value) { m_Name = value; }

		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_Destroyed;
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && (object)o == null)
				return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			Host.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
				return;
			obj.DestroyNow();
		}

		// Marks the object destroyed; GameObject and Component take themselves out of the scene first.
		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
				go = ((Component)target).gameObject;
			if (IsNull(go))
				return;
			// A child object's root is marked here. For an object that is not a root, Unity
			// instead logs a warning that DontDestroyOnLoad only works for root GameObjects.
			Transform t = go.transform;
			while (t.parent != null)
				t = t.parent;
			t.gameObject.m_DontDestroyOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, true, position, rotation);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in FindLive(type, true))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in FindLive(typeof(T), false))
				found.Add((T)o);
			return found.ToArray();
		}

		// Components (or GameObjects) of the type on active scene objects, in creation order.
		static IEnumerable<Object> FindLive(Type type, bool first)
		{
			foreach (GameObject go in Host.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
				{
					yield return go;
					continue;
				}
				foreach (Component c in go.m_Components.ToArray())
				{
					if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					{
						yield return c;
						if (first)
							break;
					}
				}
			}
		}
	}
}
