// Stand-in for UnityEngine.RenderSettings: holds the ambient light colour.
namespace UnityEngine
{
	public static class RenderSettings
	{
		public static Color ambientLight;
	}
}
