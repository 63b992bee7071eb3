namespace Renratix.Config
{
	/// <summary>
	/// Checks the signature of a configuration file over the bytes its reader hands over.
	/// </summary>
	public interface IConfigurationFileValidator
	{
		bool Validate(IConfigurationFileReader reader, byte[] data, int signatureStart);

		void AddData(byte[] data, int start, int length, bool final);

		int SignatureLength { get; }
	}
}
