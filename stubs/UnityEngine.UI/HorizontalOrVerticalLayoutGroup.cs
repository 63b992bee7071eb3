// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup: holds its spacing and expansion settings.
namespace UnityEngine.UI
{
	public class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
		public bool childForceExpandWidth = true;
		public bool childForceExpandHeight = true;
	}
}
