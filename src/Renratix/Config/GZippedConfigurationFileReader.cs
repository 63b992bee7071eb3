/*
 * Wraps another reader and gunzips the input before handing it on, so signature offsets, hashing
 * and parsing all work on the decompressed bytes.
 */
using System.Collections.Generic;

namespace Renratix.Config
{
	public class GZippedConfigurationFileReader : IConfigurationFileReader
	{
		private IConfigurationFileReader WrappedReader;
		
		public GZippedConfigurationFileReader(IConfigurationFileReader wrapped)
		{
			WrappedReader = wrapped;
		}
		
		public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
		{
			WrappedReader.AddDataToHash(data, validator);
		}
		
		public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
		{
			return WrappedReader.GetData(GZipUtil.Decompress(input), validator, out signatureStart);
		}
		
		public Dictionary<string, object> ReadDictionary(byte[] data)
		{
			return WrappedReader.ReadDictionary(data);
		}
		
		public string FileExtension
		{
			get
			{
				// Appends ".gz" to the wrapped extension, giving "json.gz" for a JSON reader.
				return WrappedReader.FileExtension + ".gz";
			}
		}
	}
}
