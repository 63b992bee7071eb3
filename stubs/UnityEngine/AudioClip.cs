// Stand-in for UnityEngine.AudioClip: a named sound that is never played.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
