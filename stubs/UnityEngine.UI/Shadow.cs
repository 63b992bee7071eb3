// Stand-in for UnityEngine.UI.Shadow: holds the shadow effect's settings; draws nothing.
namespace UnityEngine.UI
{
	public class Shadow : MonoBehaviour
	{
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance = new Vector2(1f, -1f);
		public bool useGraphicAlpha = true;
	}
}
