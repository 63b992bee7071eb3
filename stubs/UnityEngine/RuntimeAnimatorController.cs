// Stand-in for UnityEngine.RuntimeAnimatorController: the clips of an animator's states, one state a clip
// of the same name; the first clip is the state the animator starts in. The start gives the clips.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}
}
