// Stand-in for UnityEngine.RuntimePlatform: the platform the player runs on.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		WebGLPlayer = 17
	}
}
