// Stand-in for UnityEngine.Animator: moves nothing, but keeps the state it plays and fires the
// AnimationEvents of that state's clip (the clip of the controller named as the state) as scaled time
// passes them, by SendMessage to its GameObject. Play(state) enters a state; SetTrigger(name) enters the
// state "name" and SetBool(name, value) the state "name:true" / "name:false", where the controller has
// such a clip. With no state yet, it starts in the controller's first clip.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		RuntimeAnimatorController m_Controller;
		string m_State;
		AnimationClip m_Clip;
		float m_Time;
		// Events at or after this time and up to m_Time are still to fire.
		float m_FiredTo;
		bool m_FireAtFiredTo;
		int m_Entered;

		// Every animator (re)joins the frame loop's tick, which Host.Reset clears.
		public Animator()
		{
			Host.Ticking -= TickAll;
			Host.Ticking += TickAll;
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				m_Controller = value;
				m_State = null;
				m_Clip = null;
			}
		}

		public void Play(string stateName)
		{
			Enter(stateName, FindClip(stateName), 0f);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (m_Controller == null)
				return;
			foreach (AnimationClip clip in m_Controller.animationClips)
			{
				if (clip != null && Hash(clip.name) == stateNameHash)
				{
					Enter(clip.name, clip, normalizedTime * Length(clip));
					return;
				}
			}
		}

		public void SetTrigger(string name)
		{
			EnterIfClip(name);
		}

		public void SetBool(string name, bool value)
		{
			EnterIfClip(name + (value ? ":true" : ":false"));
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			string state = m_State;
			if (state == null && m_Controller != null && m_Controller.animationClips.Length > 0)
				state = m_Controller.animationClips[0].name;
			info.fullPathHash = state == null ? 0 : Hash(state);
			return info;
		}

		void EnterIfClip(string stateName)
		{
			AnimationClip clip = FindClip(stateName);
			if (clip != null && stateName != m_State)
				Enter(stateName, clip, 0f);
		}

		void Enter(string stateName, AnimationClip clip, float time)
		{
			m_State = stateName;
			m_Clip = clip;
			m_Time = time;
			m_FiredTo = time;
			m_FireAtFiredTo = true;
			m_Entered++;
		}

		AnimationClip FindClip(string stateName)
		{
			if (m_Controller == null)
				return null;
			foreach (AnimationClip clip in m_Controller.animationClips)
			{
				if (clip != null && clip.name == stateName)
					return clip;
			}
			return null;
		}

		static float Length(AnimationClip clip)
		{
			float length = 0f;
			foreach (AnimationEvent e in clip.events)
				length = Mathf.Max(length, e.time);
			return length;
		}

		// A fixed string hash (FNV-1a), standing in for Animator.StringToHash.
		static int Hash(string s)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in s)
					h = (h ^ c) * 16777619;
				return h;
			}
		}

		static void TickAll(float deltaTime)
		{
			foreach (Animator a in FindObjectsOfType<Animator>())
			{
				if (a && a.enabled && a.gameObject.activeInHierarchy)
					a.Tick(deltaTime);
			}
		}

		void Tick(float deltaTime)
		{
			if (m_State == null && m_Controller != null && m_Controller.animationClips.Length > 0)
			{
				AnimationClip first = m_Controller.animationClips[0];
				Enter(first.name, first, 0f);
			}
			if (m_Clip == null)
				return;
			m_Time += deltaTime;
			int entered = m_Entered;
			AnimationEvent[] events = (AnimationEvent[])m_Clip.events.Clone();
			Array.Sort(events, (a, b) => a.time.CompareTo(b.time));
			foreach (AnimationEvent e in events)
			{
				bool due = (m_FireAtFiredTo ? e.time >= m_FiredTo : e.time > m_FiredTo) && e.time <= m_Time;
				if (!due)
					continue;
				Fire(e);
				// A handler that entered another state (or destroyed this) ends this clip's events.
				if (entered != m_Entered || !this)
					return;
			}
			m_FiredTo = m_Time;
			m_FireAtFiredTo = false;
		}

		// Calls the function on the GameObject with the parameter its one-parameter form takes, as Unity does.
		void Fire(AnimationEvent e)
		{
			foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
			{
				for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != e.functionName || m.GetParameters().Length != 1)
							continue;
						Type p = m.GetParameters()[0].ParameterType;
						object arg = p == typeof(float) ? (object)e.floatParameter
							: p == typeof(int) ? (object)e.intParameter
							: p == typeof(string) ? (object)e.stringParameter
							: p == typeof(AnimationEvent) ? (object)e
							: e.objectReferenceParameter;
						SendMessage(e.functionName, arg);
						return;
					}
				}
			}
			SendMessage(e.functionName);
		}
	}
}
