// Stand-in for UnityEngine.Behaviour: a component that can be enabled; keeps the lifecycle state the
// player loop needs (awake, enabled, started).
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_Enabled = true;
		internal bool m_Awoken;
		internal bool m_EnableCalled;
		internal bool m_Started;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (m_Destroyed || !m_GameObject.activeInHierarchy)
					return;
				if (value)
					Activate();
				else
					Deactivate(false);
			}
		}

		// The GameObject became active (or this was added to an active one): Awake once, OnEnable if enabled.
		internal void Activate()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				Messages.Call(this, "Awake");
				if (m_Destroyed || !m_GameObject.activeInHierarchy)
					return;
			}
			if (m_Enabled && !m_EnableCalled)
			{
				m_EnableCalled = true;
				Messages.Call(this, "OnEnable");
			}
		}

		// Disabled or the GameObject became inactive: OnDisable; deactivation also stops coroutines.
		internal void Deactivate(bool hierarchy)
		{
			if (m_EnableCalled)
			{
				m_EnableCalled = false;
				Messages.Call(this, "OnDisable");
			}
			if (hierarchy)
				Host.StopCoroutines(this, null);
		}

		internal override void DestroyOwned()
		{
			if (m_Destroyed)
				return;
			Host.StopCoroutines(this, null);
			Host.CancelInvokes(this, null);
			if (m_Awoken)
			{
				m_Awoken = false;
				Messages.Call(this, "OnDestroy");
			}
			base.DestroyOwned();
		}
	}
}
