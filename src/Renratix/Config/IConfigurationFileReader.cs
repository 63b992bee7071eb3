using System.Collections.Generic;

namespace Renratix.Config
{
	/// <summary>
	/// Reads one format of configuration file: finds its signature, feeds the signed bytes to a
	/// validator and parses the root dictionary (null on failure).
	/// </summary>
	public interface IConfigurationFileReader
	{
		string FileExtension { get; }

		byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart);

		void AddDataToHash(byte[] data, IConfigurationFileValidator validator);

		Dictionary<string, object> ReadDictionary(byte[] data);
	}
}
