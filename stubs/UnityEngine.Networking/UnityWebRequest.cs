// Stand-in for UnityEngine.Networking.UnityWebRequest: Send asks WebStandIn (the server stand-in for the
// maker's hosts, an unresolved host for any other) and the request is done from the next frame on.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Progress jumps from 0 straight to 1 when the request is done, and GetAssetBundle ignores the
	/// version, hash and crc that Unity uses for caching and the CRC check.
	/// </summary>
	public class UnityWebRequest
	{
		string url;
		byte[] postData;
		Dictionary<string, string> headers;
		WebStandIn response;
		AsyncOperation operation;
		bool aborted;

		UnityWebRequest(string url, DownloadHandler downloadHandler)
		{
			this.url = url;
			this.downloadHandler = downloadHandler;
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, new DownloadHandler());
			request.postData = formData.data;
			request.headers = formData.headers;
			return request;
		}

		public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
		{
			return new UnityWebRequest(uri, new DownloadHandlerAssetBundle());
		}

		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
		{
			return new UnityWebRequest(uri, new DownloadHandlerAssetBundle());
		}

		public DownloadHandler downloadHandler { get; private set; }

		public bool isDone
		{
			get { return operation != null && operation.isDone; }
		}

		public float downloadProgress
		{
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get { return aborted ? "Request aborted" : isDone ? response.error : null; }
		}

		public AsyncOperation Send()
		{
			operation = new AsyncOperation();
			response = WebStandIn.Fetch(url, postData, headers);
			Host.NextFrame(delegate
			{
				if (!aborted)
				{
					downloadHandler.data = response.bytes;
					downloadHandler.isDone = true;
					operation.m_IsDone = true;
				}
			});
			return operation;
		}

		public string GetResponseHeader(string name)
		{
			string value = null;
			if (isDone)
			{
				response.headers.TryGetValue(name, out value);
			}
			return value;
		}

		public void Abort()
		{
			aborted = true;
		}
	}
}
