/*
 * Keeps a single music source alive across scene loads: the first instance persists and later
 * copies destroy themselves. Music pauses when another app starts playing audio and resumes only
 * if sound is enabled in settings.
 */
using UnityEngine;
using Renratix.Util;

public class MusicPlayer : MonoBehaviour
{
	public AudioSource MusicObject;

	public bool isPlaying {
		get { return MusicObject.isPlaying; }
	}

	private static MusicPlayer instance;
	public static MusicPlayer Instance {
		get { return instance; }
	}

	void Awake () {
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);

		AudioUtil.OtherAppPlayingAudioChanged += HandleOtherAppPlayingAudioChanged;

		MusicObject.playOnAwake = Settings.SoundEnabled;
	}

	void OnDestroy () {
		AudioUtil.OtherAppPlayingAudioChanged -= HandleOtherAppPlayingAudioChanged;
	}

	void HandleOtherAppPlayingAudioChanged (bool otherAppPlayingAudio) {
		if (otherAppPlayingAudio) {
			Pause();
		} else if (Settings.SoundEnabled) {
			Play();
		}
	}

	public void Play () {
		MusicObject.Play();
	}

	public void Pause () {
		MusicObject.Pause();
	}

}
