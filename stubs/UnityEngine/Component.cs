// Stand-in for UnityEngine.Component: something attached to a GameObject; lookups and SendMessage go
// through its GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.transform; }
		}

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		internal override string GetName()
		{
			return (object)m_GameObject == null ? base.GetName() : m_GameObject.name;
		}

		internal override void SetName(string value)
		{
			if ((object)m_GameObject == null)
				base.SetName(value);
			else
				m_GameObject.name = value;
		}

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			m_GameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			m_GameObject.SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			m_GameObject.SendMessage(methodName, value, options);
		}

		// Destroy(component): disable it, send OnDestroy, take it off its GameObject.
		internal override void DestroyNow()
		{
			if (m_Destroyed)
				return;
			Behaviour b = this as Behaviour;
			if ((object)b != null)
				b.Deactivate(true);
			DestroyOwned();
			m_GameObject.m_Components.Remove(this);
		}

		// Marks the component destroyed; behaviours send OnDestroy if they were awake.
		internal virtual void DestroyOwned()
		{
			m_Destroyed = true;
		}
	}
}
