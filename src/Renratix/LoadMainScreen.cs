using UnityEngine;
using UnityEngine.SceneManagement;

namespace Renratix
{
	/// <summary>
	/// On the boot object: once every component has run its initialization, the others may name the
	/// first scene (WillLoadInitialScene gets this loader), and that scene is loaded.
	/// </summary>
	public class LoadMainScreen : MonoBehaviour
	{
		public string SceneName { get; set; }

		private void Start()
		{
			SendMessage("WillLoadInitialScene", this, SendMessageOptions.DontRequireReceiver);
			SceneManager.LoadScene(SceneName);
		}
	}
}
