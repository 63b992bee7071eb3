using System;
using UnityEngine;

namespace Renratix.Util
{
	/// <summary>
	/// Sound helpers: clips played without a place in the scene, and whether another app is playing music (the
	/// game's own music then stays paused).
	/// </summary>
	public static class AudioUtil
	{
		public static event Action<bool> OtherAppPlayingAudioChanged;

		private static bool otherAppPlayingAudio;
		private static GameObject watcher;

		public static bool OtherAppPlayingAudio
		{
			get { return otherAppPlayingAudio; }
		}

		/// <summary>
		/// Checks for other apps' music now and each time the app resumes.
		/// </summary>
		public static void Initialize()
		{
			if (watcher != null)
			{
				return;
			}
			watcher = new GameObject("AudioUtil");
			UnityEngine.Object.DontDestroyOnLoad(watcher);
			watcher.AddComponent<ResumeWatcher>();
			CheckOtherAppPlayingAudio();
		}

		/// <summary>
		/// Plays the clip at the listener (the main camera), so it sounds the same wherever the caller is.
		/// </summary>
		public static void Play2DClip(AudioClip clip)
		{
			if (clip == null)
			{
				return;
			}
			Camera camera = Camera.main;
			AudioSource.PlayClipAtPoint(clip, camera != null ? camera.transform.position : Vector3.zero);
		}

		private static void CheckOtherAppPlayingAudio()
		{
			bool playing = false;
			try
			{
				using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					if (activity != null)
					{
						using (var audioManager = activity.Call<AndroidJavaObject>("getSystemService", "audio"))
						{
							playing = audioManager != null && audioManager.Call<bool>("isMusicActive");
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not ask the device whether music is playing: " + e.Message);
			}
			if (playing != otherAppPlayingAudio)
			{
				otherAppPlayingAudio = playing;
				if (OtherAppPlayingAudioChanged != null)
				{
					OtherAppPlayingAudioChanged(playing);
				}
			}
		}

		private class ResumeWatcher : MonoBehaviour
		{
			private void OnApplicationPause(bool paused)
			{
				if (!paused)
				{
					CheckOtherAppPlayingAudio();
				}
			}
		}
	}
}
