// Stand-in for UnityEngine.UI.LayoutGroup: holds its padding and child alignment; lays nothing out.
namespace UnityEngine.UI
{
	public class LayoutGroup : MonoBehaviour
	{
		public RectOffset padding = new RectOffset();
		public TextAnchor childAlignment = TextAnchor.UpperLeft;
	}
}
