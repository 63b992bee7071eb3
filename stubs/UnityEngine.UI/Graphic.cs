// Stand-in for UnityEngine.UI.Graphic: a UI element that holds its colour; draws nothing. As the engine's,
// it comes with a RectTransform.
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}
}
