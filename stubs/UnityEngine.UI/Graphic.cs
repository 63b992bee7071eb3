// Stand-in for UnityEngine.UI.Graphic: a UI element that holds its colour; draws nothing.
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}
}
