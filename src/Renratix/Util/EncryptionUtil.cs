/*
 * Encrypts and decrypts with AES in ECB mode, using the MD5 hash of a key string as the key, and
 * checks RSA signatures against an ASN.1-encoded public key. Both AES methods derive the key the
 * same way, so data encrypted with a key string and padding mode decrypts with the same two.
 * DecryptThenDecompressData passes unpadded decryption output straight to GZipUtil.Decompress.
 * Signature checking hashes the data with SHA1, builds RSAParameters from the parsed key, and
 * returns false on any failure.
 */
using System.Security.Cryptography;
using System;
using System.Text;

namespace Renratix.Util {
	public class EncryptionUtil {
		
		public static byte[] DecryptThenDecompressData( byte[] data, string encryptionKey ) {
			// With no padding removed, the input length must be a multiple of 16 bytes, and every
			// decrypted byte goes on to decompression.
			var decrypted = DecryptData( data, encryptionKey, PaddingMode.None );
            if( decrypted != null ) {
                return GZipUtil.Decompress( decrypted );
            }
            else {
                return null;
            }
		}
		
		public static byte[] DecryptData( byte[] data, string encryptionKey, PaddingMode paddingMode ) {
			
			if( data == null || encryptionKey == null ) {
				return null;
			}
			
			using( var md5 = MD5.Create() ) {
                // MD5 always yields 16 bytes, so a key string of any length becomes an AES-128
                // key.
                var keyBytes = md5.ComputeHash( Encoding.UTF8.GetBytes( encryptionKey ) );
                using( var aes = new AesManaged() ) {
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = paddingMode;
                    aes.Key = keyBytes;
                    return aes.CreateDecryptor().TransformFinalBlock( data, 0, data.Length );
                }
			}
		}

		public static byte[] EncryptData( byte[] data, string encryptionKey, PaddingMode paddingMode ) {
			if(data == null || encryptionKey == null ) {
				return null;
			}

			using (var md5 = MD5.Create()) {
				var keyBytes = md5.ComputeHash( Encoding.UTF8.GetBytes( encryptionKey ) );
				using (var aes = new AesManaged()) {
					aes.Mode = CipherMode.ECB;
					aes.Padding = paddingMode;
					aes.Key = keyBytes;
					return aes.CreateEncryptor().TransformFinalBlock( data, 0, data.Length );
				}
			}
		}

		/// <summary>
		/// Gets the RSA parameters from google's standard ASN1-encoded bytes format.
		/// </summary>
		public static RSAParameters GetRsaParameters( byte[] publicKeyInfo ) {
			var pki = (object[])ASN1Reader.ReadFully(publicKeyInfo);
			//looks like this may be left-padded and should be compensated for
			var key = (byte[])pki[1];
			var rsa = (object[])ASN1Reader.ReadFully(key);
			var mod = (byte[])rsa[0];
			byte[] chopmod;
			// A DER integer gets a leading zero byte when its top bit is set, so a 2048-bit
			// modulus can read as 257 bytes; only the last 256 are kept.
			if(mod.Length > 256) {
				chopmod = new byte[256];
				Array.Copy(mod, mod.Length - chopmod.Length, chopmod, 0, chopmod.Length);
			}
			else {
				chopmod = mod;
			}

			// Only the exponent's low 24 bits are packed, big-endian; for example 65537 becomes
			// 0x01 0x00 0x01.
			var exponent = (int)rsa[1];
			var exponentBytes = new byte[] {
				(byte)((exponent >> 16) & 0xFF),
				(byte)((exponent >> 8) & 0xFF),
				(byte)((exponent >> 0) & 0xFF)
			};
			return new RSAParameters() {
				Modulus = chopmod,
				Exponent = exponentBytes
			};
		}

		/// <summary>
		/// Verifies the signature using the Google base 64 encoded public key and signature.
		/// </summary>
		public static bool VerifyGPGIABSignature( byte[] data, byte[] signature, byte[] publicKey ) {
			try {
				var sha = SHA1.Create();
				byte[] hash = sha.ComputeHash(data);
				var rsaParam = GetRsaParameters(publicKey);

				var rsa = new RSACryptoServiceProvider(2048);
				rsa.ImportParameters(rsaParam);

				var deformatter = new RSAPKCS1SignatureDeformatter(rsa);
				deformatter.SetHashAlgorithm("SHA1");
				return deformatter.VerifySignature(hash, signature);
			}
			catch(Exception) {
				return false;
			}
		}
	}
}
