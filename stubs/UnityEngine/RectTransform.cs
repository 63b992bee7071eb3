// Stand-in for UnityEngine.RectTransform: a Transform with the UI layout values, held as data.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		Rect m_Rect = new Rect(0f, 0f, 100f, 100f);

		internal RectTransform()
		{
		}

		public Vector2 anchoredPosition { get; set; }

		public Vector2 anchorMin { get; set; }

		public Vector2 anchorMax { get; set; }

		public Vector2 pivot { get; set; }

		public Rect rect
		{
			get { return m_Rect; }
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			if (axis == Axis.Horizontal)
				m_Rect.width = size;
			else
				m_Rect.height = size;
		}
	}
}
