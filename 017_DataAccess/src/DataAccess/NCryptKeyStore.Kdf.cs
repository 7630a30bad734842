namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		/// <summary>
		/// The hash name the native key derivation takes for an algorithm id (0 to 6 the hashes, 7 to 11 their
		/// HMACs, 12 the TLS PRF, which names none): 015's EcdsaCng2, the same store, names them.
		/// </summary>
		private static string ResolveName(int hashAlgorithm)
		{
			return App.Messaging.EcdsaCng2.GetHashName(hashAlgorithm);
		}

		/// <summary>
		/// The TLS PRF of the managed derivation (kdf 12) over the agreed secret, the label before the seed, as
		/// 015's EcdsaCng2 derives it.
		/// </summary>
		private static byte[] ႷႠ(byte[] secret, byte[] label, byte[] seed, int length)
		{
			return App.Messaging.EcdsaCng2.ComputeTlsPrf(secret, label, seed, length);
		}

		/// <summary>
		/// The hash of the managed derivation for an algorithm id: the HMAC of the named hash for ids 7 to 11 (keyed
		/// by the caller), else the hash, SHA-1 for an id that names none, as 015's EcdsaCng2.CreateKdfHash
		/// creates them.
		/// </summary>
		private static System.Security.Cryptography.ICryptoTransform ႠႤႨ(int kdf)
		{
			string name = ResolveName(kdf);
			if (kdf >= 7 && kdf <= 11)
			{
				return System.Security.Cryptography.KeyedHashAlgorithm.Create("HMAC" + name);
			}
			return System.Security.Cryptography.HashAlgorithm.Create(name.Length == 0 ? "SHA1" : name);
		}
	}
}
