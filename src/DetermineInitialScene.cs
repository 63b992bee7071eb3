/*
 * Sets the passed loader to load MainScene as its scene.
 */
using UnityEngine;
using Renratix;
using Renratix.Util;

public class DetermineInitialScene : MonoBehaviour {

	void WillLoadInitialScene (LoadMainScreen loader)
	{
		loader.SceneName = "MainScene";
	}
}
