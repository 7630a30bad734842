/*
 * Decrypts a buffer with a DesKeyScheduler configured from an option value and PKCS7 padding, and
 * reads a management property's value only when a key and salt pair matches.
 */
using System.Management;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class CipherHelper2
	{
		public CipherHelper2()
		{
		}

		static CipherHelper2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public static byte[] DecryptData(byte[] data, byte[] key, byte[] iv, int option)
		{
			// Decryption is refused while DeferredResult.IsEnabled is set, by throwing a
			// CryptographicException.
			if (DeferredResult.IsEnabled)
			{
				throw new CryptographicException(ResponseParser.DecodeStringFromTable(1, 851931808, '\u00C6'));
			}
			DesKeyScheduler algorithm = new DesKeyScheduler();
			DataRowWriter.ConfigureCipher<SymmetricAlgorithm>(algorithm, option, 332, 354);
			algorithm.Padding = PaddingMode.PKCS7;
			ICryptoTransform cryptoTransform = algorithm.CreateDecryptor(key, iv);
			return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
		}

		internal static object ReadPropertyValue<T0>(T0 property, char key, int salt) where T0 : PropertyData
		{
			// The value is returned only when salt XOR key equals 10; for example, key 3 and salt
			// 9 give 10, and any other pair yields null.
			if ((salt ^ key) - 10 == 0)
			{
				return property.Value;
			}
			return null;
		}
	}
}
