// Stand-in for UnityEngine.WaitForEndOfFrame: the coroutine resumes at the end of the frame, after OnGUI.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
