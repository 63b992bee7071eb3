// Stand-in for UnityEngine.RuntimePlatform: the platform the player runs on.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android = 11
	}
}
