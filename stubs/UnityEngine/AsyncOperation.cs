// Stand-in for UnityEngine.AsyncOperation: a coroutine yielding one waits until isDone.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;

		public bool isDone
		{
			get { return m_IsDone; }
		}
	}
}
