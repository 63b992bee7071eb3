// Stand-in for UnityEngine.Canvas: holds its render mode; draws nothing. As the engine's, it comes with a
// RectTransform.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
	}
}
