// Stand-in for UnityEngine.Caching: the asset bundle cache, always empty here.
namespace UnityEngine
{
	/// <summary>
	/// Fixed answers: sizes read 0 and nothing is ever cached, unlike Unity, which reports its real
	/// cache.
	/// </summary>
	public static class Caching
	{
		public static long maximumAvailableDiskSpace
		{
			get { return 0; }
		}

		public static long spaceFree
		{
			get { return 0; }
		}

		public static long spaceOccupied
		{
			get { return 0; }
		}

		public static bool CleanCache()
		{
			return true;
		}

		public static bool IsVersionCached(string url, Hash128 hash)
		{
			return false;
		}

		public static bool IsVersionCached(string url, int version)
		{
			return false;
		}

		public static bool MarkAsUsed(string url, Hash128 hash)
		{
			return false;
		}
	}
}
