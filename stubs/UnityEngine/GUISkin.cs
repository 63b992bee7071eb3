// Stand-in for UnityEngine.GUISkin: the styles of the GUI elements, with plain paddings.
namespace UnityEngine
{
	public class GUISkin
	{
		public GUIStyle box = Plain(4, 4, 4, 4);
		public GUIStyle button = Plain(6, 6, 3, 3);
		public GUIStyle label = Plain(2, 2, 3, 3);
		public GUIStyle textField = Plain(3, 3, 3, 3);
		public GUIStyle toggle = Plain(15, 0, 3, 0);
		public GUIStyle window = Plain(8, 8, 20, 8);

		static GUIStyle Plain(int left, int right, int top, int bottom)
		{
			GUIStyle style = new GUIStyle();
			style.padding = new RectOffset(left, right, top, bottom);
			return style;
		}
	}
}
