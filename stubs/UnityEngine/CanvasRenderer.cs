// Stand-in for UnityEngine.CanvasRenderer: holds the alpha a UI element is drawn with.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		float m_Alpha = 1f;

		public float GetAlpha()
		{
			return m_Alpha;
		}

		public void SetAlpha(float alpha)
		{
			m_Alpha = alpha;
		}
	}
}
