// Stand-in for UnityEngine.AudioListener: holds the master volume; hears nothing.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}
}
