/*
 * Reader for property list files whose signature sits inside the file, with its end offset stored
 * in the file's last four bytes.
 */
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Config
{
	public class PListConfigurationFileReader : IConfigurationFileReader
	{
		public PListConfigurationFileReader()
		{
		}

		public string FileExtension
		{
			get
			{
				return "plist";
			}
		}

		private static int GetSignatureEnd(byte[] data)
		{
			if ( data == null )
			{
				return 0;
			}
			int end = data.Length-8;
			// Reads a big-endian 32-bit value from the final four bytes.
			int sigEnd = (data[end+4]<<24) | (data[end+5]<<16) | (data[end+6]<<8) | data[end+7];
			return sigEnd;
		}
		
		public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
		{
			signatureStart = GetSignatureEnd(input) - validator.SignatureLength;
			return input;
		}
		
		public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
		{
			int sigEnd = GetSignatureEnd(data);
			// Hashes the bytes before and after the signature and skips the signature itself: with
			// sigEnd 500 and a 256-byte signature, that is bytes 0 to 243, then 500 to the end.
			int sigStart = sigEnd - validator.SignatureLength;
			validator.AddData(data, 0, sigStart, false);
			validator.AddData(data, sigEnd, data.Length-sigEnd, true);
		}
		
		public Dictionary<string, object> ReadDictionary(byte[] data)
		{
			PropertyList plist = new PropertyList(data, 0, data.Length);
			return plist.RootObject as Dictionary<string, object>;
		}
	}
}
