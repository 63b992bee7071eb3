// Stand-in for UnityEngine.GameObject: a named node with components and active state; activation runs
// Awake/OnEnable/OnDisable on its behaviours the way the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the Transform as component zero and registers each non-asset object with Host, whose
	/// scene list Find and FindGameObjectsWithTag walk. Whether an object is active in the
	/// hierarchy is worked out by walking up its parents' own flags. SetActive, AddComponent and
	/// DestroyNow turn a change in that state into Activate or Deactivate calls on the object's
	/// behaviours, recursing into children that are themselves active. Adding a component first
	/// adds any RequireComponent types the object lacks.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;
		internal bool m_IsAsset;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_IsAsset = Host.BuildingAsset;
			Transform t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			t.m_GameObject = this;
			m_Components.Add(t);
			Host.AddGameObject(this);
			foreach (Type type in components)
			{
				if (!typeof(Transform).IsAssignableFrom(type))
					AddComponent(type);
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return (Transform)m_Components[0]; }
		}

		/// <summary>
		/// Any int is stored here, whereas Unity accepts only layers 0 to 31 and rejects others
		/// with an error.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is taken as the tag here, whereas Unity rejects a tag that is not defined
			// in its tag list with an error.
			set { m_Tag = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_IsAsset || m_Destroyed)
					return false;
				for (Transform t = transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool before = activeInHierarchy;
			m_ActiveSelf = value;
			if (activeInHierarchy != before)
				ActivationChanged(!before);
		}

		// Runs the lifecycle messages for this object and its children whose hierarchy state changed.
		internal void ActivationChanged(bool active)
		{
			foreach (Component c in m_Components.ToArray())
			{
				if (active != activeInHierarchy)
					return;
				Behaviour b = c as Behaviour;
				if ((object)b != null && !b.m_Destroyed)
				{
					if (active)
						b.Activate();
					else
						b.Deactivate(true);
				}
			}
			foreach (Transform child in transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
					child.m_GameObject.ActivationChanged(active);
			}
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Host.SceneObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
					found.Add(go);
			}
			return found.ToArray();
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.SceneObjects())
			{
				if (go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform))
				return transform.ToRectTransform();
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent rc = (RequireComponent)a;
				foreach (Type needed in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (needed != null && GetComponent(needed) == null)
						AddComponent(needed);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			Behaviour b = c as Behaviour;
			if ((object)b != null && activeInHierarchy)
				b.Activate();
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return (object)c == null ? default(T) : (T)(object)c;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			Collect(this, found, false, false);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(this, found, true, includeInactive);
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy && !m_IsAsset)
					continue;
				T c = t.m_GameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		static void Collect<T>(GameObject go, List<T> found, bool children, bool includeInactive)
		{
			if (children && !includeInactive && !go.activeInHierarchy && !go.m_IsAsset)
				return;
			foreach (Component c in go.m_Components)
			{
				if (c is T && !c.m_Destroyed)
					found.Add((T)(object)c);
			}
			if (!children)
				return;
			foreach (Transform child in go.transform.m_Children)
				Collect(child.m_GameObject, found, true, includeInactive);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour && !c.m_Destroyed)
					received |= Messages.Send(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed)
				return;
			foreach (Transform child in transform.m_Children.ToArray())
				child.m_GameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (Component c in m_Components.ToArray())
			{
				if (c is Behaviour && wasActive)
					((Behaviour)c).Deactivate(true);
			}
			foreach (Component c in m_Components.ToArray())
				c.DestroyOwned();
			if (transform.m_Parent != null)
				transform.m_Parent.m_Children.Remove(transform);
			transform.m_Parent = null;
			base.DestroyNow();
			Host.RemoveGameObject(this);
		}
	}
}
