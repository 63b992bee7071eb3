// Stand-in for UnityEngine.ShadowProjection: the values Unity has.
namespace UnityEngine
{
	public enum ShadowProjection
	{
		CloseFit = 0,
		StableFit = 1
	}
}
