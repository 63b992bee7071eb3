// Stand-in for UnityEngine.UI.Image: holds its sprite and options; draws nothing.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public Sprite sprite;
		public Sprite overrideSprite;
		public bool preserveAspect;

		// Whether the shown sprite has a nine-slice border.
		public bool hasBorder
		{
			get
			{
				Sprite s = overrideSprite != null ? overrideSprite : sprite;
				return s != null && (s.border.x != 0f || s.border.y != 0f || s.border.z != 0f || s.border.w != 0f);
			}
		}
	}
}
