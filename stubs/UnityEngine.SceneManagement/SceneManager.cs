// Stand-in for UnityEngine.SceneManagement.SceneManager: loading a scene, at the end of the frame, destroys
// every object not kept by DontDestroyOnLoad and runs the builder the host registered for that name.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static int sceneCount
		{
			get { return 1; }
		}

		public static Scene GetSceneAt(int index)
		{
			return GetActiveScene();
		}

		public static Scene GetActiveScene()
		{
			return new Scene(Host.ActiveSceneName, Host.ActiveSceneHandle);
		}

		public static void LoadScene(string sceneName)
		{
			Host.QueueSceneLoad(sceneName, null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			Host.QueueSceneLoad(sceneName, op);
			return op;
		}
	}
}
