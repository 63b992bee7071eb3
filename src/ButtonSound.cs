/*
 * On click, plays the assigned clip at the world origin at the set volume, or logs an error if
 * none is set.
 */
using UnityEngine;

public class ButtonSound : MonoBehaviour 
{
	public AudioClip audioClipToPlay;
	[Range(0f,1f)]
	public float volume = 1f;
	
	void OnClick()
	{
		if (audioClipToPlay != null)
		{
			AudioSource.PlayClipAtPoint(audioClipToPlay, Vector3.zero, volume);
		}
		else
		{
			Debug.LogError("Tried to play button sound but audio clip was missing");
		}
	}

}
