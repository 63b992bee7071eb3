/*
 * Plain data holders for a test server. TestResponse carries canned bytes, an error and headers,
 * and TestRequest records a request's URL, post data and headers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Renratix.Sauron.Util
{
	public class TestResponse
	{
		private Dictionary<string, string> responseHeaders;
		private byte[] bytes;
		private string text;
	
		public TestResponse(byte[] data, string error, Dictionary<string, string> responseHeaders)
		{
			bytes = data;
			Error = error;
			ResponseHeaders = responseHeaders;
		}
		
		public string Error
		{
			get;
			set;
		}
		
		public Dictionary<string, string> ResponseHeaders
		{
			get
			{
				// Never returns null; an empty table is created on first read.
				if(responseHeaders == null)
					responseHeaders = new Dictionary<string, string>();
				return responseHeaders;
			}
			set
			{
				responseHeaders = value;
			}
		}

		public byte[] Bytes
		{
			get
			{
				// Null bytes read as an empty array.
				if(bytes == null)
					bytes = new byte[0];
				return bytes;
			}
			set
			{
				bytes = value;
				text = null;
			}
		}
		
		public string Text
		{
			get
			{
				if(text == null)
					text = System.Text.Encoding.UTF8.GetString(bytes);
				return text;
			}
			// Text and Bytes stay in step: setting Text re-encodes the bytes as UTF-8, and setting
			// Bytes clears the cached text.
			set
			{
				text = value;
				bytes = System.Text.Encoding.UTF8.GetBytes(value);
			}
		}
	}
	
	public class TestRequest
	{
		public TestRequest(string url, byte[] postData, Dictionary<string, string> headers)
		{
			URL = url;
			PostData = postData;
			Headers = headers;
		}
		
		public string URL
		{
			get;
			private set;
		}
		
		public byte[] PostData
		{
			get;
			private set;
		}
		
		public Dictionary<string, string> Headers
		{
			get;
			private set;
		}
	}
}
