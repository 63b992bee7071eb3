// Stand-in for the maker's server: the HTTP answer the WWW/UnityWebRequest stand-ins hand back.
using System.Collections.Generic;

namespace ServerStandIn
{
	public class ServerResponse
	{
		public int Status;
		public byte[] Body;
		public Dictionary<string, string> Headers;

		public ServerResponse(int status, byte[] body, string contentType)
		{
			Status = status;
			Body = body;
			Headers = new Dictionary<string, string>();
			Headers["Content-Type"] = contentType;
			Headers["Content-Length"] = body.Length.ToString();
		}
	}
}
