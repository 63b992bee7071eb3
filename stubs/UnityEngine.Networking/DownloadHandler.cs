// Stand-in for UnityEngine.Networking.DownloadHandler: holds the body of a finished UnityWebRequest.
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] data;

		internal DownloadHandler()
		{
		}

		public bool isDone { get; internal set; }

		public string text
		{
			get { return data == null ? null : Encoding.UTF8.GetString(data); }
		}
	}
}
