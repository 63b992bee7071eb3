// Stand-in for UnityEngine.Coroutine: a running IEnumerator of a MonoBehaviour; nested IEnumerators run as
// sub-coroutines, and the yielded value says when the player loop resumes it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		object m_Wait;
		float m_ResumeAt;
		int m_YieldFrame;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}

		internal bool WaitsForEndOfFrame
		{
			get { return m_Wait is WaitForEndOfFrame; }
		}

		// Whether the update-time resume may run it now.
		internal bool Ready()
		{
			if (m_Done || m_Wait is WaitForEndOfFrame || Host.FrameCount <= m_YieldFrame)
				return false;
			if (m_Wait == null)
				return true;
			if (m_Wait is WaitForSeconds)
				return Time.time >= m_ResumeAt;
			if (m_Wait is Coroutine)
				return ((Coroutine)m_Wait).m_Done;
			if (m_Wait is AsyncOperation)
				return ((AsyncOperation)m_Wait).isDone;
			if (m_Wait is CustomYieldInstruction)
				return !((CustomYieldInstruction)m_Wait).keepWaiting;
			return true;
		}

		// Runs the routine up to its next yield (or its end).
		internal void Advance()
		{
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					m_Done = true;
					return;
				}
				if (m_Done)
					return;
				if (!more)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0)
						m_Done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction))
				{
					m_Stack.Push((IEnumerator)y);
					continue;
				}
				m_Wait = y;
				m_YieldFrame = Host.FrameCount;
				if (y is WaitForSeconds)
					m_ResumeAt = Time.time + ((WaitForSeconds)y).m_Seconds;
				return;
			}
		}
	}
}
