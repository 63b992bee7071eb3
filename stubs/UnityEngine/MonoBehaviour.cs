// Stand-in for UnityEngine.MonoBehaviour: base of the game's scripts; the player loop (Host) sends its
// messages; Invoke by name and coroutines run on the loop's clock.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time)
		{
			Host.AddInvoke(this, methodName, time, -1f);
		}

		public void CancelInvoke(string methodName)
		{
			Host.CancelInvokes(this, methodName);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (m_Destroyed || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			Host.AddCoroutine(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				Host.StopCoroutines(this, routine);
		}
	}
}
