// Stand-in for UnityEngine.AnimationClip: moves nothing; holds its name and its events, which the Animator
// fires as the clip's time passes them.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public AnimationEvent[] events = new AnimationEvent[0];
	}
}
