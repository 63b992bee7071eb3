// Stand-in for the engine's HTTP stack, shared by WWW and UnityWebRequest: the maker's hosts are answered by
// the in-process server stand-in, file:// URLs from disk, every other host fails to resolve. No socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using ServerStandIn;

namespace UnityEngine
{
	internal class WebStandIn
	{
		internal byte[] bytes = new byte[0];
		internal string error;
		internal Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal static WebStandIn Fetch(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			WebStandIn result = new WebStandIn();
			if (url != null && url.StartsWith("file://"))
			{
				string path = "/" + Uri.UnescapeDataString(url.Substring("file://".Length)).TrimStart('/');
				if (File.Exists(path))
				{
					result.bytes = File.ReadAllBytes(path);
				}
				else
				{
					result.error = "Couldn't open file " + path;
				}
				return result;
			}
			if (url == null || !MakerServer.Serves(url))
			{
				result.error = "Could not resolve host";
				return result;
			}
			ServerResponse response;
			try
			{
				response = MakerServer.Handle(url, postData, requestHeaders ?? new Dictionary<string, string>());
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				result.error = "500 Internal Server Error";
				return result;
			}
			string reason = Regex.Replace(((HttpStatusCode)response.Status).ToString(), "(?<=[a-z])(?=[A-Z])", " ");
			result.headers["STATUS"] = "HTTP/1.1 " + response.Status + " " + reason;
			if (response.Headers != null)
			{
				foreach (KeyValuePair<string, string> header in response.Headers)
				{
					result.headers[header.Key] = header.Value;
				}
			}
			if (response.Body != null)
			{
				result.bytes = response.Body;
			}
			if (response.Status >= 400)
			{
				result.error = response.Status + " " + reason;
			}
			return result;
		}
	}
}
