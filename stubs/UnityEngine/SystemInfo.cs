// Stand-in for UnityEngine.SystemInfo: fixed values of a plain Android phone.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Phone"; } }
		public static string deviceName { get { return "<unknown>"; } }
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static int graphicsShaderLevel { get { return 30; } }
	}
}
