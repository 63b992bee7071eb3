// Stand-in for UnityEngine.GL: there is no render target, so Clear does nothing.
namespace UnityEngine
{
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
