// Stand-in for UnityEngine.Canvas: holds its render mode; draws nothing.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
	}
}
