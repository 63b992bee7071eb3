using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Renratix.Util {
	/// <summary>
	/// Runs work on Unity's main thread (now, queued from other threads, or after a delay), starts
	/// coroutines on a hidden object that lives across scenes, and runs delayed work on background
	/// threads. The instance must first be touched on the main thread.
	/// </summary>
	public class ThreadingUtil {
		static ThreadingUtil instance;

		public static ThreadingUtil Instance {
			get {
				// A new one is made when the engine has destroyed the hidden object (a reset).
				if (instance == null || instance.behaviour == null) {
					instance = new ThreadingUtil();
				}
				return instance;
			}
		}

		readonly Thread mainThread;
		readonly ThreadingUtilBehaviour behaviour;
		readonly List<Action> queue = new List<Action>();

		ThreadingUtil() {
			mainThread = Thread.CurrentThread;
			behaviour = new GameObject("ThreadingUtil").AddComponent<ThreadingUtilBehaviour>();
			behaviour.Owner = this;
		}

		public bool IsMainThread {
			get { return Thread.CurrentThread == mainThread; }
		}

		/// <summary>
		/// Runs the action at once on the main thread, else queues it for the next frame.
		/// </summary>
		public void RunOnUnityMainThread(Action action) {
			RunOnUnityMainThread(action, false);
		}

		/// <summary>
		/// With wait set, a call from another thread returns only once the action has run.
		/// </summary>
		public void RunOnUnityMainThread(Action action, bool wait) {
			if (IsMainThread) {
				action();
				return;
			}
			if (!wait) {
				Enqueue(action);
				return;
			}
			using (ManualResetEvent done = new ManualResetEvent(false)) {
				Enqueue(() => {
					try {
						action();
					} finally {
						done.Set();
					}
				});
				done.WaitOne();
			}
		}

		/// <summary>
		/// Runs the action on the main thread after the delay (0: on a later frame).
		/// </summary>
		public void RunOnUnityMainThread(Action action, float delay) {
			RunLater(action, delay);
		}

		public void RunOnUnityMainThread(IEnumerator coroutine) {
			RunLater(coroutine, 0f);
		}

		public object RunLater(IEnumerator coroutine) {
			return RunLater(coroutine, 0f);
		}

		/// <summary>
		/// Starts the coroutine on the main thread after the delay. Without delay on the main
		/// thread it runs at once up to its first yield, as StartCoroutine does. The result is a
		/// receipt for CancelRunLater.
		/// </summary>
		public object RunLater(IEnumerator coroutine, float delay) {
			Receipt receipt = new Receipt();
			if (delay > 0) {
				coroutine = Delayed(delay, coroutine);
			}
			if (IsMainThread) {
				receipt.Coroutine = behaviour.StartCoroutine(coroutine);
			} else {
				Enqueue(() => {
					if (!receipt.Canceled) {
						receipt.Coroutine = behaviour.StartCoroutine(coroutine);
					}
				});
			}
			return receipt;
		}

		/// <summary>
		/// Runs the action on the main thread after the delay, never before the next frame.
		/// </summary>
		public object RunLater(Action action, float delay) {
			return RunLater(Later(delay, action), 0f);
		}

		public void CancelRunLater(object receipt) {
			Receipt r = receipt as Receipt;
			if (r == null) {
				return;
			}
			r.Canceled = true;
			if (r.Coroutine != null && behaviour != null) {
				behaviour.StopCoroutine(r.Coroutine);
			}
		}

		public void RunOnBackgroundThread(Action action, float delaySeconds) {
			ThreadPool.QueueUserWorkItem(state => {
				if (delaySeconds > 0) {
					Thread.Sleep(TimeSpan.FromSeconds(delaySeconds));
				}
				action();
			});
		}

		/// <summary>
		/// Inlines nested IEnumerators, so the whole chain runs as one coroutine (or one loop).
		/// </summary>
		public static IEnumerator FlattenCoroutine(IEnumerator coroutine) {
			List<IEnumerator> stack = new List<IEnumerator>();
			stack.Push(coroutine);
			while (stack.Count > 0) {
				IEnumerator top = stack.Peek();
				if (!top.MoveNext()) {
					stack.Pop();
				} else if (top.Current is IEnumerator) {
					stack.Push((IEnumerator)top.Current);
				} else {
					yield return top.Current;
				}
			}
		}

		static IEnumerator Delayed(float delay, IEnumerator coroutine) {
			yield return new WaitForSeconds(delay);
			yield return coroutine;
		}

		static IEnumerator Later(float delay, Action action) {
			if (delay > 0) {
				yield return new WaitForSeconds(delay);
			} else {
				yield return null;
			}
			action();
		}

		void Enqueue(Action action) {
			lock (queue) {
				queue.Add(action);
			}
		}

		void RunQueued() {
			Action[] actions;
			lock (queue) {
				if (queue.Count == 0) {
					return;
				}
				actions = queue.ToArray();
				queue.Clear();
			}
			foreach (Action action in actions) {
				try {
					action();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		class Receipt {
			public Coroutine Coroutine;
			public bool Canceled;
		}

		class ThreadingUtilBehaviour : MonoBehaviour {
			public ThreadingUtil Owner;

			void Awake() {
				DontDestroyOnLoad(gameObject);
			}

			void Update() {
				if (Owner != null) {
					Owner.RunQueued();
				}
			}
		}
	}
}
