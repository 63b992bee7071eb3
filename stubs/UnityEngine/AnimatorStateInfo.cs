// Stand-in for UnityEngine.AnimatorStateInfo: the hash of the state an Animator plays.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
	}
}
