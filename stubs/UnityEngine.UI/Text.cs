// Stand-in for UnityEngine.UI.Text: holds its text and layout settings; draws nothing.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text = "";
		public Font font;
		public int fontSize = 14;
		public float lineSpacing = 1f;
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;
		public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;
	}
}
