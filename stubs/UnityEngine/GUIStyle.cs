// Stand-in for UnityEngine.GUIStyle: holds its settings; sizes text roughly (half the font size a
// character, 1.2 times it a line) plus its padding.
namespace UnityEngine
{
	public class GUIStyle
	{
		public int fontSize;
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
		public bool richText;
		public bool wordWrap;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			fontSize = other.fontSize;
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			alignment = other.alignment;
			normal = new GUIStyleState();
			normal.background = other.normal.background;
		}

		public Vector2 CalcSize(GUIContent content)
		{
			float size = fontSize > 0 ? fontSize : 13;
			int length = content.text == null ? 0 : content.text.Length;
			return new Vector2(length * size * 0.5f + padding.left + padding.right, size * 1.2f + padding.top + padding.bottom);
		}
	}
}
