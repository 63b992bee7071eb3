// Stand-in for UnityEngine.TextMesh: holds its text and style; draws nothing. Its size is estimated as
// Unity lays text out: a line is fontSize * characterSize / 10 units high, a character half as wide.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public Color color = Color.white;

		// The text's box in local space, placed by the anchor.
		internal Bounds LocalBounds()
		{
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Mathf.Max(longest, line.Length);
			float lineHeight = (fontSize > 0 ? fontSize : 13) * characterSize * 0.1f;
			float width = longest * lineHeight * 0.5f;
			float height = lineHeight * (1 + (lines.Length - 1) * lineSpacing);
			int column = (int)anchor % 3, row = (int)anchor / 3;
			Vector3 center = new Vector3((1 - column) * width * 0.5f, (row - 1) * height * 0.5f, 0f);
			return new Bounds(center, new Vector3(width, height, 0f));
		}
	}
}
