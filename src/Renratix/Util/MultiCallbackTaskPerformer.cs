using System;
using System.Collections.Generic;
using UnityEngine;

// Generic class that handles performing a task, where the task is identified by a Task object, and callbacks are
// identified by a delegate.
// Performing a Task is a coroutine that sets a value to its result
// If a task is currently running, it will just add the callback to the callbacks called on completion
namespace Renratix.Util
{
	// TTask is (hopefully) a struct or a class implementing IEquatable
	public abstract class MultiCallbackTaskPerformer<TTask, TResult> where TTask : IEquatable<TTask>
	{
		private class TaskInfo
		{
			public ResultCallback Callbacks;

			public TaskInfo(ResultCallback callback)
			{
				Callbacks = callback;
			}

			public void AddCallback(ResultCallback callback)
			{
				Callbacks += callback;
			}
		}
		
		// Defines the return value to all the callbacks
		public delegate void ResultCallback(TResult loadedObject);
		
		/// <summary>
		/// Callers that ask for a task already pending return at once, and their callback runs when
		/// the first run completes.
		/// </summary>
		public System.Collections.IEnumerator PerformTask(TTask task, ResultCallback callback)
		{
			TaskInfo taskInfo = null;
			
			// See if we're already running this task
			if (PendingTasks.ContainsKey(task))
				taskInfo = PendingTasks[task];

			// If we are running this, just add the callback and leave
			if (taskInfo != null)
			{
				taskInfo.AddCallback(callback);
				yield break;
			}

			// Set up a new task
			taskInfo = new TaskInfo(callback);
			// Registered before the task starts, so requests made while it is yielding join it.
			PendingTasks[task] = taskInfo;

			TResult result = default(TResult);

			System.Collections.IEnumerator taskEnum = DoPerformTask(task, (TResult taskResult) => { result = taskResult;	});

			try
			{
				while(taskEnum.MoveNext())
				{
					yield return taskEnum.Current;
				}
			}
			finally
			{
				// The task is done, remove it from the pending list
				PendingTasks.Remove(task);
			}

			// call all the callbacks with the loaded asset
			CallCallbacks(taskInfo, task, result);
		}
		
		protected abstract System.Collections.IEnumerator DoPerformTask(TTask task, ResultCallback loadedCallback);
		
		private void CallCallbacks(TaskInfo loadInfo, TTask task, TResult result)
		{
			// Each callback is called separately, so one that throws is logged and the rest still
			// run.
			foreach(Delegate callback in loadInfo.Callbacks.GetInvocationList())
			{
				if (callback != null)
				{
					try
					{
						((ResultCallback)callback)(result);
					}
					catch(Exception e)
						{
						// Log the exception, with the callback's Unity object as context if it has one.
						Debug.LogError("Exception raised in callback after completing task " + task);
						UnityEngine.Object unityObject = callback.Target as UnityEngine.Object;

						// Cast to object to test real null, bypassing Unity's overloaded equality
						// for destroyed objects.
						if ((object)unityObject != null)
							Debug.LogException(e, unityObject);
						else
							Debug.LogException(e);
					}
				}
			}
		}
		
		private Dictionary<TTask, TaskInfo> PendingTasks = new Dictionary<TTask, TaskInfo>();
	}
}
