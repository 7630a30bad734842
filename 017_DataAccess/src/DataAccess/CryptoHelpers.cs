using System;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// Static helpers of the crypto code over .NET's algorithm types and the current
	/// CryptoProvider: algorithm creation by name, property setters, random bytes, signing,
	/// verification and public-key encryption by key type (RSAParameters, DSAParameters, or a
	/// CipherTransform2 curve key for NCryptKeyStore), the sign-byte handling of big integers and
	/// the prime search of DSA parameters. The twin of 015's CryptographyHelper.
	/// </summary>
	internal static class CryptoHelpers
	{
		public static bool EqualsIgnoreCase(string a, string b)
		{
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static void ApplyCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
		{
			algorithm.Mode = mode;
		}

		public static void ApplyPaddingMode(SymmetricAlgorithm algorithm, PaddingMode mode)
		{
			algorithm.Padding = mode;
		}

		public static void ApplyKeyBytes(SymmetricAlgorithm algorithm, byte[] key)
		{
			algorithm.Key = key;
		}

		public static byte[] GetSymmetricKey(SymmetricAlgorithm algorithm)
		{
			return algorithm.Key;
		}

		public static void ApplyInitVector(SymmetricAlgorithm algorithm, byte[] iv)
		{
			algorithm.IV = iv;
		}

		public static void ApplyKeySize(SymmetricAlgorithm algorithm, int bits)
		{
			algorithm.KeySize = bits;
		}

		public static int GetKeySizeValue(SymmetricAlgorithm algorithm)
		{
			return algorithm.KeySize;
		}

		public static int GetFeedbackSize(SymmetricAlgorithm algorithm)
		{
			return algorithm.FeedbackSize;
		}

		public static void ApplyAsymmetricSize(AsymmetricAlgorithm algorithm, int bits)
		{
			algorithm.KeySize = bits;
		}

		public static int GetAsymmetricSize(AsymmetricAlgorithm algorithm)
		{
			return algorithm.KeySize;
		}

		public static int GetInputBlockSize(ICryptoTransform transform)
		{
			return transform.InputBlockSize;
		}

		public static int GetOutputBlockSize(ICryptoTransform transform)
		{
			return transform.OutputBlockSize;
		}

		/// <summary>The size of the digest in bits.</summary>
		public static int GetHashSize(HashAlgorithm algorithm)
		{
			return algorithm.HashSize;
		}

		/// <summary>The digest computed last.</summary>
		public static byte[] ComputeHashBytes(HashAlgorithm algorithm)
		{
			return algorithm.Hash;
		}

		public static void ApplyHmacKey(KeyedHashAlgorithm algorithm, byte[] key)
		{
			algorithm.Key = key;
		}

		public static SymmetricAlgorithm CreateSymmetric(string name)
		{
			return CryptoProvider.GetInstance().CreateSymmetric(name);
		}

		/// <summary>
		/// From a new provider of the given kind (CryptoProvider.CreateInstance) rather than the
		/// current one.
		/// </summary>
		public static SymmetricAlgorithm CreateSymmetricFor(string name, bool managed)
		{
			return CryptoProvider.CreateInstance(managed).CreateSymmetric(name);
		}

		public static HashAlgorithm CreateHash(string name)
		{
			return CryptoProvider.GetInstance().CreateHash(name);
		}

		public static HashAlgorithm CreateHashNamed(string name)
		{
			return CryptoProvider.GetInstance().CreateDigest(name);
		}

		public static KeyedHashAlgorithm CreateKeyedHash(string name)
		{
			return CryptoProvider.GetInstance().CreateKeyedHash(name);
		}

		public static KeyedHashAlgorithm CreateKeyedHashFor(string name, bool managed)
		{
			return CryptoProvider.CreateInstance(managed).CreateKeyedHash(name);
		}

		public static AsymmetricAlgorithm CreateAsymmetric(string name)
		{
			return CryptoProvider.GetInstance().CreateAsymmetric(name);
		}

		public static RandomNumberGenerator CreateRng(string name)
		{
			return CryptoProvider.GetInstance().CreateRandom(name);
		}

		/// <summary>
		/// Null instead of an exception when the provider has no generator by that name.
		/// </summary>
		public static RandomNumberGenerator TryCreateRng(string name)
		{
			try
			{
				return CreateRng(name);
			}
			catch (CryptographicException)
			{
			}
			return null;
		}

		/// <summary>
		/// Random bytes none of which is zero (as PKCS #1 padding needs them).
		/// </summary>
		public static byte[] CreateRandomBytes(int count)
		{
			byte[] bytes = new byte[count];
			FillBytes(bytes, 0, count);
			return bytes;
		}

		public static void FillRandom(byte[] buffer)
		{
			FillBytes(buffer, 0, buffer.Length);
		}

		public static void FillBytes(byte[] buffer, int offset, int count)
		{
			using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
			{
				CopyRandom(generator, buffer, offset, count);
			}
		}

		public static void FillRandomBuffer(RandomNumberGenerator generator, byte[] buffer)
		{
			CopyRandom(generator, buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Fills count bytes from offset (no more than the buffer holds) with nonzero random bytes.
		/// </summary>
		public static void CopyRandom(RandomNumberGenerator generator, byte[] buffer, int offset, int count)
		{
			count = Math.Min(count, buffer.Length - offset);
			byte[] bytes = new byte[count];
			generator.GetBytes(bytes);
			int zeros = 0;
			for (int index = 0; index < bytes.Length; index++)
			{
				if (bytes[index] == 0)
				{
					zeros++;
				}
			}
			while (zeros > 0)
			{
				byte[] spare = new byte[zeros * 3];
				generator.GetBytes(spare);
				int next = 0;
				for (int index = 0; index < bytes.Length && zeros > 0; index++)
				{
					if (bytes[index] != 0)
					{
						continue;
					}
					while (next < spare.Length && spare[next] == 0)
					{
						next++;
					}
					if (next == spare.Length)
					{
						break;
					}
					bytes[index] = spare[next++];
					zeros--;
				}
			}
			Array.Copy(bytes, 0, buffer, offset, count);
		}

		/// <summary>
		/// Hashes data with the named digest and signs the digest.
		/// </summary>
		public static byte[] SignDataWithKey(object key, byte[] data, string hashName)
		{
			byte[] hash = CreateHash(hashName).ComputeHash(data);
			return SignWithPlain(key, hash, hashName);
		}

		public static byte[] SignWithPlain(object key, byte[] hash, string hashName)
		{
			return EncryptRsaData(key, hash, hashName, false);
		}

		/// <summary>
		/// Signs a digest; pss picks RSA-PSS over PKCS #1 v1.5 for an RSA key.
		/// </summary>
		public static byte[] EncryptRsaData(object key, byte[] hash, string hashName, bool pss)
		{
			return EncryptRsaCore(key, hash, hashName, pss, hashName, -1, false, true);
		}

		public static byte[] EncryptRsaDataFull(object key, byte[] hash, string hashName, bool pss, string maskHashName, int saltLength, bool der)
		{
			return EncryptRsaCore(key, hash, hashName, pss, maskHashName, saltLength, der, true);
		}

		/// <summary>
		/// The key's type picks the algorithm: RSAParameters sign with RSA (named digest, or with
		/// named false a raw PKCS #1 block over the bytes as given), DSAParameters with DSA, a
		/// CipherTransform2 with NCryptKeyStore's curve. der asks DSA and curve signatures as a DER
		/// SEQUENCE of two INTEGERs rather than r and s back to back. .NET's PSS takes its salt as
		/// long as the digest, so saltLength and maskHashName are not read.
		/// </summary>
		public static byte[] EncryptRsaCore(object key, byte[] hash, string hashName, bool pss, string maskHashName, int saltLength, bool der, bool named)
		{
			if (key is RSAParameters)
			{
				using (RSACng rsa = new RSACng())
				{
					rsa.ImportParameters((RSAParameters)key);
					if (!named)
					{
						return RawPkcs1((RSAParameters)key, hash, null);
					}
					return rsa.SignHash(hash, ToHashName(hashName), pss ? RSASignaturePadding.Pss : RSASignaturePadding.Pkcs1);
				}
			}
			byte[] signature;
			if (key is DSAParameters)
			{
				using (DSACng dsa = new DSACng())
				{
					dsa.ImportParameters((DSAParameters)key);
					signature = dsa.CreateSignature(hash);
				}
			}
			else if (key is CipherTransform2)
			{
				NCryptKeyStore curve = new NCryptKeyStore();
				curve.RestoreFromEnvelope((CipherTransform2)key);
				signature = curve.ProtectData(hash);
			}
			else
			{
				throw new CryptographicException(Convert.ToString(key));
			}
			return der ? SplitToDer(signature) : signature;
		}

		private static byte[] SplitToDer(byte[] signature)
		{
			byte[] r = new byte[signature.Length / 2];
			byte[] s = new byte[signature.Length - r.Length];
			Array.Copy(signature, 0, r, 0, r.Length);
			Array.Copy(signature, r.Length, s, 0, s.Length);
			return EncodeAsnInteger(r, s);
		}

		/// <summary>
		/// PKCS #1 v1.5 block type 1 over the bytes as given (no DigestInfo is added): without a
		/// signature, the signature with the private exponent; with one, that signature when the
		/// public exponent gives back the block, else null.
		/// </summary>
		private static byte[] RawPkcs1(RSAParameters key, byte[] data, byte[] signature)
		{
			byte[] modulusBytes = NormalizeBigInt(key.Modulus);
			int length = modulusBytes.Length;
			if (data.Length > length - 11)
			{
				throw new CryptographicException();
			}
			byte[] block = new byte[length];
			block[1] = 1;
			for (int index = 2; index < length - data.Length - 1; index++)
			{
				block[index] = 255;
			}
			Array.Copy(data, 0, block, length - data.Length, data.Length);
			BigNumber modulus = new BigNumber(1, modulusBytes);
			if (signature == null)
			{
				return PadLeft(new BigNumber(1, block).ModPow(new BigNumber(1, key.D), modulus).GetBytes(), length);
			}
			byte[] recovered = PadLeft(new BigNumber(1, signature).ModPow(new BigNumber(1, key.Exponent), modulus).GetBytes(), length);
			for (int index = 0; index < length; index++)
			{
				if (recovered[index] != block[index])
				{
					return null;
				}
			}
			return signature;
		}

		private static byte[] PadLeft(byte[] bytes, int length)
		{
			if (bytes.Length >= length)
			{
				return bytes;
			}
			byte[] padded = new byte[length];
			Array.Copy(bytes, 0, padded, length - bytes.Length, bytes.Length);
			return padded;
		}

		private static HashAlgorithmName ToHashName(string name)
		{
			return new HashAlgorithmName(name.Replace("-", string.Empty).ToUpperInvariant());
		}

		/// <summary>
		/// Hashes data with the named digest and checks the signature over it; any crypto failure
		/// reads as an invalid signature.
		/// </summary>
		public static bool VerifyRsaSignature(object key, byte[] signature, byte[] data, string hashName)
		{
			try
			{
				byte[] hash = CreateHash(hashName).ComputeHash(data);
				return VerifySignature(key, signature, hash, hashName);
			}
			catch (CryptographicException)
			{
			}
			return false;
		}

		public static bool VerifySignature(object key, byte[] signature, byte[] hash, string hashName)
		{
			return VerifyCoreFull(key, signature, hash, hashName, false, hashName, -1, true);
		}

		public static bool VerifyCore(object key, byte[] signature, byte[] hash, string hashName, bool pss, string maskHashName, int saltLength)
		{
			return VerifyCoreFull(key, signature, hash, hashName, pss, maskHashName, saltLength, true);
		}

		/// <summary>
		/// Checks a signature over a digest with the key's algorithm (see EncryptRsaCore); a DER
		/// signature of DSA or a curve is read back into r and s first. With named false the RSA
		/// block is compared with the bytes as given.
		/// </summary>
		public static bool VerifyCoreFull(object key, byte[] signature, byte[] hash, string hashName, bool pss, string maskHashName, int saltLength, bool named)
		{
			try
			{
				if (key is RSAParameters)
				{
					using (RSACng rsa = new RSACng())
					{
						rsa.ImportParameters((RSAParameters)key);
						if (!named)
						{
							return RawPkcs1((RSAParameters)key, hash, signature) != null;
						}
						return rsa.VerifyHash(hash, signature, ToHashName(hashName), pss ? RSASignaturePadding.Pss : RSASignaturePadding.Pkcs1);
					}
				}
				KeyIvPair pair = new KeyIvPair();
				if (key is DSAParameters)
				{
					DSAParameters parameters = (DSAParameters)key;
					if (ParseAsnKey(signature, pair))
					{
						int size = parameters.Q.Length;
						signature = new byte[size * 2];
						CopyRight(pair.Key, signature, 0, size);
						CopyRight(pair.Iv, signature, size, size);
					}
					using (DSACng dsa = new DSACng())
					{
						dsa.ImportParameters(parameters);
						return dsa.VerifySignature(hash, signature);
					}
				}
				NCryptKeyStore curve = new NCryptKeyStore();
				curve.RestoreFromEnvelope((CipherTransform2)key);
				return curve.VerifySignature(hash, signature);
			}
			catch (CryptographicException)
			{
			}
			return false;
		}

		private static void CopyRight(byte[] source, byte[] target, int offset, int size)
		{
			source = NormalizeBigInt(source);
			int length = Math.Min(source.Length, size);
			Array.Copy(source, source.Length - length, target, offset + size - length, length);
		}

		/// <summary>
		/// RSA encryption (oaep: OAEP over the named digest, else PKCS #1 v1.5); other keys throw.
		/// </summary>
		public static byte[] EncryptDsa(object key, byte[] data, bool oaep)
		{
			return EncryptDsaFull(key, data, oaep, null, null, null);
		}

		public static byte[] EncryptDsaFull(object key, byte[] data, bool oaep, byte[] label, string hashName, string maskHashName)
		{
			if (!(key is RSAParameters))
			{
				throw new CryptographicException(Convert.ToString(key));
			}
			using (RSACng rsa = new RSACng())
			{
				rsa.ImportParameters((RSAParameters)key);
				return rsa.Encrypt(data, ToPadding(oaep, hashName));
			}
		}

		public static byte[] EncryptDsaAlt(object key, byte[] data, bool oaep)
		{
			return EncryptDsaPlain(key, data, oaep, null, null, null);
		}

		/// <summary>
		/// RSA decryption, the reverse of EncryptDsaFull.
		/// </summary>
		public static byte[] EncryptDsaPlain(object key, byte[] data, bool oaep, byte[] label, string hashName, string maskHashName)
		{
			if (!(key is RSAParameters))
			{
				throw new CryptographicException(Convert.ToString(key));
			}
			using (RSACng rsa = new RSACng())
			{
				rsa.ImportParameters((RSAParameters)key);
				return rsa.Decrypt(data, ToPadding(oaep, hashName));
			}
		}

		private static RSAEncryptionPadding ToPadding(bool oaep, string hashName)
		{
			if (!oaep)
			{
				return RSAEncryptionPadding.Pkcs1;
			}
			return hashName == null ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.CreateOaep(ToHashName(hashName));
		}

		/// <summary>
		/// The magnitude bytes of a non-negative number, without the sign byte.
		/// </summary>
		public static byte[] GetBytesFromBigInt(BigNumber value)
		{
			return NormalizeBigInt(value.ToByteArray());
		}

		/// <summary>
		/// Drops one leading zero byte, such as a sign byte: {0x00, 0x80} becomes {0x80}.
		/// </summary>
		public static byte[] NormalizeBigInt(byte[] bytes)
		{
			return App.Messaging.CryptographyHelper.StripLeadingZero(bytes);
		}

		/// <summary>
		/// Adds a zero byte when the top bit is set: {0x80} becomes {0x00, 0x80}.
		/// </summary>
		public static byte[] PadPositive(byte[] bytes)
		{
			return App.Messaging.CryptographyHelper.AddLeadingZeroIfNeeded(bytes);
		}

		/// <summary>
		/// A shorter input gains one leading zero byte, a longer one loses at most one.
		/// </summary>
		public static byte[] ResizeBytes(byte[] bytes, int length)
		{
			return App.Messaging.CryptographyHelper.PadToLength(bytes, length);
		}

		/// <summary>
		/// SEQUENCE { INTEGER first, INTEGER second }.
		/// </summary>
		public static byte[] EncodeAsnInteger(byte[] first, byte[] second)
		{
			return App.Messaging.CryptographyHelper.EncodeDerSignature(first, second);
		}

		/// <summary>
		/// Reads SEQUENCE { INTEGER, INTEGER } into pair's Key and Iv; false when the bytes are not
		/// of that shape.
		/// </summary>
		public static bool ParseAsnKey(byte[] encoded, KeyIvPair pair)
		{
			App.Messaging.KeyParts parts = new App.Messaging.KeyParts();
			if (!App.Messaging.CryptographyHelper.TryDecodeDerIntegers(encoded, parts))
			{
				return false;
			}
			pair.Key = parts.Primary;
			pair.Iv = parts.Secondary;
			return true;
		}

		public static bool IsValidKeySize(KeySizes[] sizes, int bits)
		{
			foreach (KeySizes size in sizes)
			{
				if (bits >= size.MinSize && bits <= size.MaxSize && (size.SkipSize == 0 ? bits == size.MinSize : (bits - size.MinSize) % size.SkipSize == 0))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Always throws: the size asked for is in none of the ranges.
		/// </summary>
		public static void ValidateKeySizes(KeySizes[] sizes)
		{
			throw new CryptographicException();
		}

		/// <summary>
		/// A probable prime p with min &lt;= p &lt;= max and p = residue (mod modulus), drawn at
		/// random; null when the range holds none. 015's CryptoHelper.ComputeSquareRootRandom over
		/// PrimeGenerator.
		/// </summary>
		public static BigNumber GenerateKeyPart(BigNumber min, BigNumber max, BigNumber residue, BigNumber modulus, Random random)
		{
			BigNumber candidate;
			int attempt = 0;
			do
			{
				// After 15 random tries the search runs from min, and its result is taken only
				// when no second prime follows it in the range.
				if (++attempt == 16)
				{
					candidate = SearchPrime(min, max, residue, modulus);
					if (candidate == null)
					{
						return null;
					}
					if (SearchPrime(candidate, max, residue, modulus) == null)
					{
						return candidate;
					}
				}
				BigNumber span = max.Subtract(min);
				do
				{
					candidate = new BigNumber(span.BitLength(), random);
				}
				while (candidate.CompareTo(span) > 0);
				candidate = candidate.Add(min);
				BigNumber limit = candidate.Add(modulus.Multiply(BigNumber.ValueOf(max.BitLength())));
				if (limit.CompareTo(max) > 0)
				{
					limit = max;
				}
				candidate = SearchPrime(candidate, limit, residue, modulus);
			}
			while (candidate == null);
			return candidate;
		}

		private static BigNumber SearchPrime(BigNumber min, BigNumber max, BigNumber residue, BigNumber modulus)
		{
			BigNumber divisor = residue.Gcd(modulus);
			BigNumber two = BigNumber.ValueOf(2L);
			if (!divisor.Equals(BigNumber.One))
			{
				return min.CompareTo(divisor) <= 0 && divisor.CompareTo(max) <= 0 ? divisor : null;
			}
			// An odd modulus is doubled, with the residue moved to the odd one of its two lifts.
			if (modulus.TestBit(0))
			{
				return SearchPrime(min, max, BigNumber.One.Subtract(residue).Mod(two).Multiply(modulus).Add(residue), modulus.Multiply(two));
			}
			min = residue.Subtract(min).Mod(modulus).Add(min);
			if (min.CompareTo(max) == 1)
			{
				return null;
			}
			PrimeGenerator generator = new PrimeGenerator(min, max, modulus);
			for (BigNumber candidate = generator.NextPrime(); candidate != null; candidate = generator.NextPrime())
			{
				if (candidate.IsProbablePrime(20))
				{
					return candidate;
				}
			}
			return null;
		}
	}
}
