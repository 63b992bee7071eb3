// Stand-in for UnityEngine.CanvasGroup: holds the alpha of a group of UI elements.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}
}
