// Stand-in for UnityEngine.UI.RawImage: holds its texture; draws nothing.
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		public Texture texture;
	}
}
