// Stand-in for UnityEngine.UI.LayoutElement: holds the sizes a layout would give it; -1 is unset.
namespace UnityEngine.UI
{
	public class LayoutElement : MonoBehaviour
	{
		public bool ignoreLayout;
		public float minWidth = -1f;
		public float minHeight = -1f;
		public float preferredWidth = -1f;
		public float preferredHeight = -1f;
		public float flexibleWidth = -1f;
		public float flexibleHeight = -1f;
	}
}
