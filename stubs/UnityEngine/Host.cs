// Stand-in for the Unity player itself: the host (the start, the tests) drives the engine through this
// class: reset, run frames, register scene builders and resources. It keeps the scene's objects, the
// coroutines, Invoke timers and the end-of-frame destroy and scene-load queues.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Host
	{
		sealed class Timer
		{
			public MonoBehaviour Target;
			public string Method;
			public float Due;
			public float Repeat;
		}

		sealed class PendingDestroy
		{
			public Object Target;
			public float Due;
		}

		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Timer> timers = new List<Timer>();
		static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<AsyncOperation> sceneOperations = new List<AsyncOperation>();
		static string pendingScene;
		static int assetDepth;

		internal static int FrameCount { get; private set; }

		internal static string ActiveSceneName { get; private set; }

		// Counts the scenes loaded: a scene loaded again under the same name is another scene.
		internal static int ActiveSceneHandle { get; private set; }

		public static bool QuitRequested { get; internal set; }

		// Raised each frame after Update and the coroutines, with the scaled frame time.
		internal static event Action<float> Ticking;

		internal static bool BuildingAsset
		{
			get { return assetDepth > 0; }
		}

		public static void Reset(string dataFolder)
		{
			foreach (GameObject go in gameObjects)
			{
				foreach (Component c in go.m_Components)
					c.m_Destroyed = true;
				go.m_Destroyed = true;
			}
			gameObjects.Clear();
			coroutines.Clear();
			timers.Clear();
			destroys.Clear();
			scenes.Clear();
			sceneOperations.Clear();
			pendingScene = null;
			assetDepth = 0;
			Resources.Clear();
			Ticking = null;
			FrameCount = 0;
			ActiveSceneName = "";
			QuitRequested = false;
			Time.ResetClock();
			Application.Configure(dataFolder);
			PlayerPrefs.Load(dataFolder);
			Input.ResetInput();
			GUI.ResetGui();
			ResetDevice();
			ServerStandIn.MakerServer.Reset(dataFolder);
		}

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		public static void RegisterResource(string path, Func<Object> make)
		{
			Resources.makers[path] = make;
			Resources.loaded.Remove(path);
		}

		public static void AddResourceFolder(string folder)
		{
			Resources.folders.Add(folder);
		}

		// Runs make() with every GameObject it creates made an asset (a prefab): out of the scene, no messages;
		// Instantiate makes live copies of it.
		public static T MakeAsset<T>(Func<T> make) where T : Object
		{
			assetDepth++;
			try
			{
				return make();
			}
			finally
			{
				assetDepth--;
			}
		}

		public static void Run(float seconds, float step = 1f / 30f)
		{
			for (float t = 0f; t < seconds - step * 0.001f && !QuitRequested; t += step)
				Step(step);
		}

		public static bool RunUntil(Func<bool> done, float maxSeconds, float step = 1f / 30f)
		{
			for (float t = 0f; ; t += step)
			{
				if (done())
					return true;
				if (t >= maxSeconds - step * 0.001f || QuitRequested)
					return false;
				Step(step);
			}
		}

		// One frame: Start/Update, Invoke timers, coroutines, Ticking, LateUpdate, OnGUI, end-of-frame
		// coroutines, destroys and scene load.
		public static void Step(float deltaTime)
		{
			FrameCount++;
			Time.Advance(deltaTime);
			Input.BeginFrame();
			foreach (MonoBehaviour b in Behaviours())
			{
				if (!b.m_Started && Live(b))
				{
					b.m_Started = true;
					IEnumerator routine = Messages.Call(b, "Start") as IEnumerator;
					if (routine != null && Live(b))
						b.StartCoroutine(routine);
				}
			}
			SendToStarted("Update");
			RunTimers();
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.m_Done || !c.m_Owner.m_GameObject.activeInHierarchy || c.m_Owner.m_Destroyed)
					coroutines.Remove(c);
				else if (c.Ready())
					c.Advance();
			}
			Action<float> ticking = Ticking;
			if (ticking != null)
			{
				foreach (Action<float> tick in ticking.GetInvocationList())
				{
					try
					{
						tick(Time.deltaTime);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			SendToStarted("LateUpdate");
			GUI.BeginPass();
			SendToStarted("OnGUI");
			GUI.EndPass();
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.m_Done && c.WaitsForEndOfFrame && !c.m_Owner.m_Destroyed)
					c.Advance();
			}
			coroutines.RemoveAll(c => c.m_Done);
			RunDestroys();
			LoadPendingScene();
			Input.EndFrame();
		}

		static bool Live(Behaviour b)
		{
			return b.enabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy;
		}

		// The scripts of the scene, in the order their objects were made.
		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in gameObjects.ToArray())
			{
				foreach (Component c in go.m_Components)
				{
					if (c is MonoBehaviour)
						list.Add((MonoBehaviour)c);
				}
			}
			return list;
		}

		static void SendToStarted(string message)
		{
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.m_Started && Live(b) && Messages.Has(b, message))
					Messages.Call(b, message);
			}
		}

		// Sends an application message (OnApplicationPause, OnApplicationFocus, OnApplicationQuit) to every
		// script on an active object.
		static void SendToAll(string message, object value)
		{
			foreach (MonoBehaviour b in Behaviours())
			{
				if (!b.m_Destroyed && b.m_GameObject.activeInHierarchy)
					Messages.Send(b, message, value);
			}
		}

		// The app goes to the background (true) or comes back (false), as the phone does it.
		public static void Pause(bool paused)
		{
			SendToAll("OnApplicationFocus", !paused);
			SendToAll("OnApplicationPause", paused);
		}

		// The app is shut down: OnApplicationQuit, then every object is destroyed with its messages.
		public static void Quit()
		{
			SendToAll("OnApplicationQuit", null);
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (go.transform.parent == null)
					go.DestroyNow();
			}
			QuitRequested = true;
		}

		internal static IList<GameObject> SceneObjects()
		{
			return gameObjects.ToArray();
		}

		internal static void AddGameObject(GameObject go)
		{
			if (!go.m_IsAsset)
				gameObjects.Add(go);
		}

		internal static void RemoveGameObject(GameObject go)
		{
			gameObjects.Remove(go);
		}

		internal static void AddCoroutine(Coroutine c)
		{
			coroutines.Add(c);
		}

		// Stops one coroutine of the behaviour, or all of them when routine is null.
		internal static void StopCoroutines(Behaviour owner, Coroutine routine)
		{
			foreach (Coroutine c in coroutines)
			{
				if (c.m_Owner == (object)owner && (routine == null || c == (object)routine))
					c.m_Done = true;
			}
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			Timer t = new Timer();
			t.Target = target;
			t.Method = method;
			t.Due = Time.time + delay;
			t.Repeat = repeat;
			timers.Add(t);
		}

		// Cancels the behaviour's Invoke timers of that method, or all of them when method is null.
		internal static void CancelInvokes(Behaviour target, string method)
		{
			timers.RemoveAll(t => t.Target == (object)target && (method == null || t.Method == method));
		}

		static void RunTimers()
		{
			foreach (Timer t in timers.ToArray())
			{
				if (!timers.Contains(t) || Time.time < t.Due)
					continue;
				if (t.Repeat > 0f)
					t.Due += t.Repeat;
				else
					timers.Remove(t);
				object result;
				if (!t.Target.m_Destroyed && !Messages.TryCall(t.Target, t.Method, out result))
					Debug.LogError("Trying to Invoke method: " + t.Target.GetType().Name + "." + t.Method + " couldn't be called.");
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			PendingDestroy d = new PendingDestroy();
			d.Target = obj;
			d.Due = Time.time + delay;
			destroys.Add(d);
		}

		static void RunDestroys()
		{
			for (int round = 0; round < 10; round++)
			{
				List<PendingDestroy> due = destroys.FindAll(d => Time.time >= d.Due);
				if (due.Count == 0)
					return;
				foreach (PendingDestroy d in due)
				{
					destroys.Remove(d);
					if (d.Target)
						d.Target.DestroyNow();
				}
			}
		}

		internal static void QueueSceneLoad(string name, AsyncOperation operation)
		{
			pendingScene = name;
			if (operation != null)
				sceneOperations.Add(operation);
		}

		// Destroys every root object not kept by DontDestroyOnLoad, then builds the scene.
		static void LoadPendingScene()
		{
			if (pendingScene == null)
				return;
			string name = pendingScene;
			pendingScene = null;
			AsyncOperation[] operations = sceneOperations.ToArray();
			sceneOperations.Clear();
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			}
			else
			{
				foreach (GameObject go in gameObjects.ToArray())
				{
					if (go.transform.parent == null && !go.m_DontDestroyOnLoad)
						go.DestroyNow();
				}
				ActiveSceneName = name;
				ActiveSceneHandle++;
				try
				{
					build();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			foreach (AsyncOperation op in operations)
				op.m_IsDone = true;
		}
	}
}
