/*
 * Waits a configured number of seconds after the component starts, then loads the scene named by
 * NameOfLevelToLoad; the delay is taken from SecondsToWaitAndroid.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneAfterDelay : MonoBehaviour
{
	public string NameOfLevelToLoad;
    public float SecondsToWaitIOS;
	public float SecondsToWaitAndroid;

    private void Start()
    {
        float secondsToWait = SecondsToWaitAndroid;

        Invoke("LoadScene", secondsToWait);
    }

    private void LoadScene()
    {
        SceneManager.LoadScene(NameOfLevelToLoad);
    }
}
