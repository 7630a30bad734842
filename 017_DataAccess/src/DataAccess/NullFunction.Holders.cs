using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// A decoder type key and the outer type of a holder the obfuscator moved here.
	/// </summary>
	internal partial class NullFunction
	{
		/// <summary>
		/// The settings of a client TLS cipher suite (CacheEntry): its name, kinds and sizes, the
		/// bulk cipher with its encryptor, the MAC hash with its key, and the IV.
		/// </summary>
		internal sealed class TransformState
		{
			internal string password;
			internal int keySize;
			internal int blockSize;
			internal int feedbackSize;
			internal int offset;
			internal int count;
			internal SymmetricAlgorithm algorithm;
			internal KeyedHashAlgorithmBase mode;
			internal byte[] salt;
			internal byte[] buffer;
			internal ICryptoTransform transform;
		}
	}
}
