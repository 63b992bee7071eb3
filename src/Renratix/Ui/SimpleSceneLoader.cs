using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

/* put this on a blank scene */
namespace Renratix.Ui
{
	public class SimpleSceneLoader : MonoBehaviour {
		
		//name of level to load 
		public string NameOfLevelToLoad;
		public float SecondsToWaitIOS;
		public float SecondsToWaitAndroid;


		IEnumerator Start()
		{
			float secondsToWait = SecondsToWaitIOS;
			// The Android value always replaces the iOS value here.
			secondsToWait = SecondsToWaitAndroid;

			yield return new WaitForSeconds(secondsToWait);
			SceneManager.LoadScene(NameOfLevelToLoad);
		}
	}
}
