/*
 * Thin wrapper that forwards RSA key, encryption and signing calls to an AsymmetricAlgorithmBase.
 * It casts the algorithm to RsaPkcs1Algorithm for every call except the key-size ones, so any
 * other algorithm type fails at that cast.
 */
using System.Security.Cryptography;

namespace App.Messaging
{
	internal sealed class RsaEngineAdapter
	{
		private AsymmetricAlgorithmBase algorithm;

		private int keySize;

		internal RsaEngineAdapter(AsymmetricAlgorithmBase algorithm)
		{
			this.algorithm = algorithm;
		}

		internal RsaEngineAdapter(AsymmetricAlgorithmBase algorithm, int keySize)
		{
			this.algorithm = algorithm;
			this.keySize = keySize;
		}

		/// <summary>
		/// Reads the size from the algorithm, not from the keySize field.
		/// </summary>
		public int GetKeySize()
		{
			try
			{
				return CryptographyHelper.GetAsymmetricKeySize(algorithm);
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
		}

		public void SetKeySize(int size)
		{
			try
			{
				CryptographyHelper.SetAsymmetricKeySize(algorithm, size);
				// The field is updated only after the algorithm has accepted the new size.
				keySize = size;
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
		}

		public void Reset()
		{
			((RsaPkcs1Algorithm)algorithm).ClearKeys();
		}

		public void ImportRsaParameters(RSAParameters parameters)
		{
			((RsaPkcs1Algorithm)algorithm).ImportParameters(parameters);
		}

		/// <summary>
		/// Always passes true as the second export flag; RsaCipher.GenerateKey calls the two-flag
		/// form with false instead.
		/// </summary>
		public RSAParameters ExportParameters(bool includePrivate)
		{
			return ExportRsaParameters(includePrivate, true);
		}

		public RSAParameters ExportRsaParameters(bool includePrivate, bool flag)
		{
			return ((RsaPkcs1Algorithm)algorithm).ExportKeyParameters(includePrivate, flag);
		}

		public byte[] EncryptData(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			return ((RsaPkcs1Algorithm)algorithm).Encrypt(data, useOaep, label, hashAlgorithm, mgfHashName);
		}

		public byte[] DecryptData(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			return ((RsaPkcs1Algorithm)algorithm).Decrypt(data, useOaep, label, hashAlgorithm, mgfHashName);
		}

		/// <summary>
		/// hashName is passed twice, as the hash and as the second hash-name argument; VerifyHash
		/// does the same.
		/// </summary>
		public byte[] SignHash(byte[] hash, string hashName, bool usePss, int saltLength)
		{
			return ((RsaPkcs1Algorithm)algorithm).SignWithHashNameOptions(hash, hashName, usePss, hashName, saltLength);
		}

		public bool VerifyHash(byte[] hash, string hashName, byte[] signature, bool usePss, int saltLength, bool checkDigestInfo)
		{
			return ((RsaPkcs1Algorithm)algorithm).VerifyHashNameFull(hash, hashName, signature, usePss, hashName, saltLength, checkDigestInfo);
		}
	}
}
