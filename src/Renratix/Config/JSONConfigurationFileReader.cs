/*
 * Reader for JSON files that carry their signature as the last SignatureLength bytes.
 */
using System.Text;
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Config
{
	public class JSONConfigurationFileReader : IConfigurationFileReader
	{
		public JSONConfigurationFileReader()
		{
		}

		public string FileExtension
		{
			get
			{
				return "json";
			}
		}

		public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
		{
			if ( input != null )
			{
				// With a 256-byte signature and a 1000-byte input, the signature starts at 744.
				signatureStart = input.Length - validator.SignatureLength;
			}
			else
			{
				signatureStart = 0;
			}
			return input;
		}
		
		public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
		{
			// Hashes everything before the signature in one final block, which is bytes 0 to 743
			// in that example.
			validator.AddData(data, 0, data.Length - validator.SignatureLength, true);
		}
		
		public Dictionary<string, object> ReadDictionary(byte[] data)
		{
			string str = UTF8Encoding.UTF8.GetString(data);
			JSONObject jsonObject = JSONObject.Parse(str);
			if ( jsonObject == null )
			{
				return null;
			}
			return jsonObject.ToDictionary();
		}

	}
}
