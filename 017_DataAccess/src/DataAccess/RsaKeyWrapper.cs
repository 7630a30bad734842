/*
 * Wraps an asymmetric algorithm and routes each key, encryption and signing call by its runtime
 * type: an RSACryptoServiceProvider is called directly, and any other algorithm is cast to
 * PaddedRsaCipher. The held algorithm and the keySize field are shared state, and SetKeySize
 * records the size that EnsureRsaProvider later uses to build a fresh provider.
 * CryptographicExceptions from size operations are rethrown wrapped in AppException.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class RsaKeyWrapper
	{
		/// <summary>
		/// Remembered size for building a replacement provider; GetKeySize does not read it.
		/// </summary>
		private int keySize;

		private AsymmetricAlgorithm algorithm = null;

		static RsaKeyWrapper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal RsaKeyWrapper(AsymmetricAlgorithm algorithm, int keySize)
		{
			this.algorithm = algorithm;
			this.keySize = keySize;
		}

		public int GetKeySize()
		{
			try
			{
				// Queries the live algorithm, so the result can differ from the keySize field.
				return CryptoHelpers.GetAsymmetricSize(algorithm);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		public void SetKeySize(int size)
		{
			try
			{
				CryptoHelpers.ApplyAsymmetricSize(algorithm, size);
				// Set only after ApplyAsymmetricSize returns, so a failed resize leaves the field
				// unchanged.
				keySize = size;
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		public void EnsureRsaProvider()
		{
			// Any algorithm that is not a provider must be a PaddedRsaCipher, or the cast throws
			// InvalidCastException; the same holds in every method below.
			if (!(algorithm is RSACryptoServiceProvider))
			{
				((PaddedRsaCipher)algorithm).GenerateKey();
			}
			else
			{
				// Replaces the held instance, and with it its current key, by a new provider of
				// keySize bits.
				algorithm = new RSACryptoServiceProvider(keySize);
			}
		}

		public void ImportKey(RSAParameters parameters)
		{
			if (!(algorithm is RSACryptoServiceProvider))
			{
				((PaddedRsaCipher)algorithm).ImportParameters(parameters);
			}
			else
			{
				((RSACryptoServiceProvider)algorithm).ImportParameters(parameters);
			}
		}

		public RSAParameters ExportKey(bool includePrivateParameters, bool extended)
		{
			if (!(algorithm is RSACryptoServiceProvider))
			{
				return ((PaddedRsaCipher)algorithm).ExportKeyParameters(includePrivateParameters, extended);
			}

			// The provider path ignores the extended flag.
			return ((RSACryptoServiceProvider)algorithm).ExportParameters(includePrivateParameters);
		}

		public byte[] EncryptData(byte[] data, bool fOAEP, byte[] optionalEntropy, object scope, string additionalEntropy)
		{
			if (!(algorithm is RSACryptoServiceProvider))
			{
				return ((PaddedRsaCipher)algorithm).EncryptPadded(data, fOAEP, optionalEntropy, scope, additionalEntropy);
			}
			// Only data and fOAEP reach the provider; the entropy, scope and additional entropy
			// arguments go unused here.
			return ((RSACryptoServiceProvider)algorithm).Encrypt(data, fOAEP);
		}

		public byte[] DecryptData(byte[] data, bool fOAEP, byte[] optionalEntropy, object scope, string additionalEntropy)
		{
			if (!(algorithm is RSACryptoServiceProvider))
			{
				return ((PaddedRsaCipher)algorithm).DecryptPadded(data, fOAEP, optionalEntropy, scope, additionalEntropy);
			}
			return ((RSACryptoServiceProvider)algorithm).Decrypt(data, fOAEP);
		}

		public byte[] EncryptKey(byte[] data, string hashAlgorithm, bool padded, int options)
		{
			if (!(algorithm is RSACryptoServiceProvider))
			{
				return ((PaddedRsaCipher)algorithm).EncryptHashedValue(data, hashAlgorithm, padded, hashAlgorithm, options);
			}
			// Padded signing is only served by PaddedRsaCipher; the provider path rejects it with
			// code 101.
			if (padded)
			{
				throw new AppException(101, ReturnValueCommand.DecodeTableEntry(1079435260, 22, 6, 10L));
			}
			return ((RSACryptoServiceProvider)algorithm).SignHash(data, hashAlgorithm);
		}

		public bool VerifySignature(byte[] hash, string hashAlgorithm, byte[] signature, bool padded, int options, bool strict)
		{
			if (!(algorithm is RSACryptoServiceProvider))
			{
				return ((PaddedRsaCipher)algorithm).VerifyHash(hash, hashAlgorithm, signature, padded, hashAlgorithm, options, strict);
			}
			if (padded)
			{
				throw new AppException(101, ReturnValueCommand.DecodeTableEntry(1079435260, 10, 6, 15L));
			}
			// options and strict only matter on the PaddedRsaCipher path.
			return ((RSACryptoServiceProvider)algorithm).VerifyHash(hash, hashAlgorithm, signature);
		}
	}
}
