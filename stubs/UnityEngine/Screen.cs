// Stand-in for UnityEngine.Screen: a fixed 720x1280 portrait phone screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }

		public static Resolution currentResolution
		{
			get
			{
				Resolution resolution = new Resolution();
				resolution.width = width;
				resolution.height = height;
				return resolution;
			}
		}
	}
}
