using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Renratix.Util
{
	// Utility functions for implementing the 'Invoke' and 'InkvokeRepeading' schtick of MonoBehaviours, which requires
	// conforming to a strcit interface to provide a callack as a method name.  This extends this mechanism to arbitrary
	// System.Actions
	public static class MonoBehaviourExtensions
	{
		private class CoroutinePointer
		{
			public Coroutine Obj;
			public bool Canceled;
		}

		/// <summary>
		/// Keyed weakly by behaviour identity, so a destroyed behaviour does not keep its
		/// dictionary alive.
		/// </summary>
		private static WeakIdentityDictionary<MonoBehaviour, Dictionary<Action, CoroutinePointer>> ActiveCoroutines = new WeakIdentityDictionary<MonoBehaviour, Dictionary<Action, CoroutinePointer>>();

		// "Calls the method /methodName/ in /time/ seconds."
		public static void Invoke(this MonoBehaviour behavior, Action method, float time)
		{
			CoroutinePointer coroutine = new CoroutinePointer();

			coroutine.Obj = behavior.StartCoroutine(CallAfterDelay(behavior, method, time, 0, coroutine));

			AddRunningCoroutine(behavior, method, coroutine);
		}

		// "Invokes the method /methodName/ in /time/ seconds, then repeatedly every /repeatRate/ seconds."
		public static void InvokeRepeating(this MonoBehaviour behavior, Action method, float time, float repeatRate)
		{
			CoroutinePointer coroutine = new CoroutinePointer();

			coroutine.Obj = behavior.StartCoroutine(CallAfterDelay(behavior, method, time, repeatRate, coroutine));

			AddRunningCoroutine(behavior, method, coroutine);
		}

		private static void AddRunningCoroutine(MonoBehaviour behavior, Action action, CoroutinePointer coroutine)
		{
			Dictionary<Action, CoroutinePointer> behaviorCoroutines = ActiveCoroutines[behavior];
			if (behaviorCoroutines == null)
			{
				behaviorCoroutines = new Dictionary<Action, CoroutinePointer>();
				ActiveCoroutines[behavior] = behaviorCoroutines;
			}
			// Only one entry per action: invoking the same delegate again overwrites the pointer,
			// and CancelInvoke then stops only the latest coroutine.
			behaviorCoroutines[action] = coroutine;
		}

		private static void RemoveRunningCoroutine(MonoBehaviour behavior, Action action)
		{
			Dictionary<Action, CoroutinePointer> behaviorCoroutines = ActiveCoroutines[behavior];
			if (behaviorCoroutines == null) return;
			behaviorCoroutines.Remove(action);
		}

		// Cancels the pending Invoke of /method/ on this MonoBehaviour.
		public static void CancelInvoke(this MonoBehaviour behavior, Action method)
		{			
			Dictionary<Action, CoroutinePointer> behaviorCoroutines = ActiveCoroutines[behavior];
			if (behaviorCoroutines == null) return;
			CoroutinePointer coroutine;
			if (behaviorCoroutines.TryGetValue(method, out coroutine))
			{
				coroutine.Canceled = true;
				behavior.StopCoroutine(coroutine.Obj);
				behaviorCoroutines.Remove(method);
			}
			if (behaviorCoroutines.Count == 0) ActiveCoroutines.Remove(behavior);
		}

		// Inner function to call the callback.
		private static IEnumerator CallAfterDelay(MonoBehaviour behavior, Action action, float time, float repeatRate, CoroutinePointer ptr)
		{
			yield return new WaitForSeconds(time);

			if (repeatRate > 0)
			{
				// Repeating invokes loop until cancelled and are never removed from the table by
				// themselves.
				while (!ptr.Canceled)
				{
					// The canceled flag is checked only between calls, so an action that cancels
					// itself still finishes its current call.
					action();
					yield return new WaitForSeconds(repeatRate);
				}
			}
			else
			{
				action();
				// If it's not canceled, remove itself from the list of running Invokes.
				Dictionary<Action, CoroutinePointer> behaviorCoroutines = ActiveCoroutines[behavior];
				CoroutinePointer current;
				if (behaviorCoroutines != null && behaviorCoroutines.TryGetValue(action, out current) && current == ptr)
					RemoveRunningCoroutine(behavior, action);
			}
		}
	}
}
