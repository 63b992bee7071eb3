using System.Security.Cryptography;

namespace Renratix.Config
{
	/// <summary>
	/// Verifies an RSA PKCS#1 v1.5 signature over a SHA-512 digest of the bytes the reader selects.
	/// </summary>
	class SHA512ConfigurationFileValidator : IConfigurationFileValidator
	{
		// This key is used to validate the authenticity of downloaded data.
		private static RSAParameters PublicKey = new RSAParameters()
		{
			// Placeholder: the 2048-bit public key modulus (257 bytes with a leading zero).
			Modulus = new byte[257],
			Exponent = new byte[]
			{
				0x01,0x00,0x01
			}
		};

		private SHA512 Hash;

		public SHA512ConfigurationFileValidator()
		{
		}
		
		public bool Validate(IConfigurationFileReader reader, byte[] data, int signatureStart)
		{
			// A fresh hash per call; AddData is only valid between here and the reset below, and
			// the reader must finish with a final block.
			Hash = SHA512.Create();
			reader.AddDataToHash(data, this);
			byte[] digest = Hash.Hash;
			Hash = null;
			RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
			try
			{
				RSA.ImportParameters(PublicKey);
			}
			catch (CryptographicException)
			{
				// A key that cannot check a signature (the placeholder above) passes no file.
				return false;
			}
			RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(RSA);
			RSADeformatter.SetHashAlgorithm("SHA512");
			// 256 bytes matches a 2048-bit RSA key.
			byte[] signature = new byte[SignatureLength];
			System.Array.Copy(data, signatureStart, signature, 0, SignatureLength);
			return RSADeformatter.VerifySignature(digest, signature);
		}
		
		public void AddData(byte[] data, int start, int length, bool final)
		{
			if ( final )
			{
				Hash.TransformFinalBlock(data, start, length);
			}
			else
			{
				// Output goes back into the input array at offset 0. For SHA512 the output is a
				// copy of the input, so the bytes are unchanged.
				Hash.TransformBlock(data, start, length, data, 0);
			}
		}

		public int SignatureLength
		{
			get
			{
				return 256;
			}
		}
	}
}
