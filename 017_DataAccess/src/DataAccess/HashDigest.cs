using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The hash of a whole array under an algorithm's name (015's HashEngine.ComputeHash), through
	/// the crypto provider of CryptoHelpers. A null or empty name gives null; a name the provider
	/// does not know throws its CryptographicException.
	/// </summary>
	internal sealed class HashDigest
	{
		public static byte[] ProtectWithKey(string algorithm, byte[] data)
		{
			if (algorithm == null || algorithm.Length <= 0)
			{
				return null;
			}
			HashAlgorithm hash = CryptoHelpers.CreateHashNamed(algorithm);
			return hash.ComputeHash(data);
		}
	}
}
