// Stand-in for UnityEngine.GUIStyleState: holds a style's background.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background;
	}
}
