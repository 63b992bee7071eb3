// Stand-in for UnityEngine.AudioSource: holds its settings and whether it plays; no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public bool playOnAwake = true;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
		}
	}
}
