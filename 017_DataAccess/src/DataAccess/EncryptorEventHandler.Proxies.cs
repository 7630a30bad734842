using System.Data;
using System.Security.Cryptography;

namespace DataAccess
{
	// The proxies of EncryptorEventHandler (EncryptorEventHandler.cs, left out of the build) that the
	// key readers, cipher streams and the PKCS #12 reader call.
	internal sealed partial class EncryptorEventHandler
	{
		internal static ICryptoTransform CreateDecryptor<T0>(T0 algorithm, byte[] key, byte[] iv, int check1, int check2) where T0 : SymmetricAlgorithm
		{
			// Returns null unless check1 XOR check2 is 41, e.g. 40 and 1.
			if ((check2 ^ check1) != 41)
			{
				return null;
			}
			return algorithm.CreateDecryptor(key, iv) as ICryptoTransform;
		}

		internal static object GetFieldValue<T0>(T0 record, int index, int check1, int check2)
		{
			// Returns null unless check1 XOR check2 is 116; record must implement IDataRecord or
			// the cast throws.
			if ((check2 ^ check1) != 116)
			{
				return null;
			}
			return ((IDataRecord)record).GetValue(index);
		}
	}
}
