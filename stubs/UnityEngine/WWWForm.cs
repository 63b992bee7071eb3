// Stand-in for UnityEngine.WWWForm: fields sent url-encoded.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0)
			{
				fields.Append('&');
			}
			fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		/// <summary>
		/// Unlike Unity's WWWForm, where data and headers are public, both are internal here.
		/// </summary>
		internal byte[] data
		{
			get { return Encoding.UTF8.GetBytes(fields.ToString()); }
		}

		internal Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}
}
