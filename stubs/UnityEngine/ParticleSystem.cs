// Stand-in for UnityEngine.ParticleSystem: emits nothing; Play is accepted.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public void Play()
		{
		}
	}
}
