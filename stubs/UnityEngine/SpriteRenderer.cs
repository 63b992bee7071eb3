// Stand-in for UnityEngine.SpriteRenderer: holds its sprite and colour; its bounds are the sprite's.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		internal override Bounds LocalBounds()
		{
			return sprite != null ? sprite.bounds : base.LocalBounds();
		}
	}
}
