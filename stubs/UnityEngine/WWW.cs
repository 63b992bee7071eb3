// Stand-in for UnityEngine.WWW: the request is answered at once (WebStandIn) and reads as done from the next
// frame on, so `yield return www` and isDone loops wait one frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		WebStandIn response;
		volatile bool done;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			response = WebStandIn.Fetch(url, postData, headers);
			Host.NextFrame(delegate { done = true; });
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return done; }
		}

		public override bool keepWaiting
		{
			get { return !done; }
		}

		public string error
		{
			get { return done ? response.error : null; }
		}

		public byte[] bytes
		{
			get { return done ? response.bytes : new byte[0]; }
		}

		public int bytesDownloaded
		{
			get { return bytes.Length; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return done ? response.headers : new Dictionary<string, string>(); }
		}

		public AssetBundle assetBundle
		{
			get { return null; }
		}

		public void LoadImageIntoTexture(Texture2D texture)
		{
			texture.LoadImage(bytes, false);
		}

		public void Dispose()
		{
		}
	}
}
