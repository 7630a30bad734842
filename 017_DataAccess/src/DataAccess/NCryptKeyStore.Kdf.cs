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
		private static byte[] ComputeTlsPrf(byte[] secret, byte[] label, byte[] seed, int length)
		{
			return App.Messaging.EcdsaCng2.ComputeTlsPrf(secret, label, seed, length);
		}

		/// <summary>
		/// The hash of the managed derivation for an algorithm id: the HMAC of the named hash for ids 7 to 11 (keyed
		/// by the caller), else the hash, SHA-1 for an id that names none, as 015's EcdsaCng2.CreateKdfHash
		/// creates them.
		/// </summary>
		private static System.Security.Cryptography.ICryptoTransform CreateKdfHash(int kdf)
		{
			string name = ResolveName(kdf);
			if (kdf >= 7 && kdf <= 11)
			{
				return System.Security.Cryptography.KeyedHashAlgorithm.Create("HMAC" + name);
			}
			return System.Security.Cryptography.HashAlgorithm.Create(name.Length == 0 ? "SHA1" : name);
		}

		/// <summary>
		/// The managed SP 800-56A concatenation derivation of ImportKeyBlob under the named hash: the agreed
		/// secret, then the algorithm id, both parties' info and the optional public and private info as other
		/// info, one hash block long, as 015's EcdsaCng2.DeriveConcatKdfManaged derives it. The required inputs
		/// are checked as the native form (the six-argument DeriveKeyMaterial) checks them.
		/// </summary>
		private byte[] DeriveKeyMaterial(CipherTransform2 envelope, string hashName, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo)
		{
			if (algorithmId == null || algorithmId.Length == 0)
			{
				throw new System.Security.Cryptography.CryptographicException(DaemonDataSourceFactory.ResolveName('Ö', 0, 1485167563, typeof(MelmeTro.Formatters.tobold)));
			}
			if (partyUInfo == null || partyUInfo.Length == 0)
			{
				throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.MIMEPart.GetString(null, 5, 'P', 278950031));
			}
			if (partyVInfo == null || partyVInfo.Length == 0)
			{
				throw new System.Security.Cryptography.CryptographicException(nsoftware.IPWorks.ECertMgr.GetString(13, 6, 675249711));
			}
			this.OpenStorage();
			this.EnsureKeyReady();
			this.ValidateEnvelope(envelope);
			byte[] secret = DeriveSharedSecret(base.OutputBuffer, envelope, false);
			System.IO.MemoryStream otherInfo = new System.IO.MemoryStream();
			foreach (byte[] part in new byte[][] { algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo })
			{
				if (part != null)
				{
					otherInfo.Write(part, 0, part.Length);
				}
			}
			App.Messaging.HashAlgorithmBase hash = App.Messaging.CryptographyHelper.CreateHashAlgorithm(hashName);
			return App.Messaging.EcdsaCng2.ComputeConcatKdf(secret, hash, App.Messaging.CryptographyHelper.GetHashStateBits(hash) / 8, otherInfo.ToArray());
		}
	}
}
