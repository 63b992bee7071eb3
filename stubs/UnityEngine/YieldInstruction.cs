// Stand-in for UnityEngine.YieldInstruction: base of what a coroutine may yield to the player loop.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
