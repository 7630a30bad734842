using System;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The crypto helpers under the names the managed RSA, DSA and cipher code calls; most forward
	/// to CryptoHelpers. ModPowBlinded is the prime search of DSA parameters over BigNumber4 and
	/// PrimeSieve.
	/// </summary>
	internal static class CryptoHelper
	{
		public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
		{
			algorithm.Mode = mode;
		}

		public static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode mode)
		{
			algorithm.Padding = mode;
		}

		public static void SetKey(SymmetricAlgorithm algorithm, byte[] key)
		{
			algorithm.Key = key;
		}

		public static byte[] GetKey(SymmetricAlgorithm algorithm)
		{
			return algorithm.Key;
		}

		public static void SetIV(SymmetricAlgorithm algorithm, byte[] iv)
		{
			algorithm.IV = iv;
		}

		public static void SetBlockSize(SymmetricAlgorithm algorithm, int bits)
		{
			algorithm.BlockSize = bits;
		}

		public static void SetHmacKey(KeyedHashAlgorithm algorithm, byte[] key)
		{
			algorithm.Key = key;
		}

		public static void ConfigureAsymmetric(AsymmetricAlgorithm algorithm, int bits)
		{
			algorithm.KeySize = bits;
		}

		/// <summary>The size of the digest in bits.</summary>
		public static int GetHashSize(HashAlgorithm algorithm)
		{
			return algorithm.HashSize;
		}

		/// <summary>The digest computed last.</summary>
		public static byte[] ComputeHash(HashAlgorithm algorithm)
		{
			return algorithm.Hash;
		}

		public static HashAlgorithm CreateHashAlgorithm(string name)
		{
			return CryptoHelpers.CreateHash(name);
		}

		public static HashAlgorithm CreateHashAlgorithmByName(string name)
		{
			return CryptoHelpers.CreateHashNamed(name);
		}

		public static SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
		{
			return CryptoHelpers.CreateSymmetric(name);
		}

		public static AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			return CryptoHelpers.CreateAsymmetric(name);
		}

		/// <summary>Random bytes none of which is zero.</summary>
		public static byte[] CreateRandomBytes(int count)
		{
			return CryptoHelpers.CreateRandomBytes(count);
		}

		public static void FillRandomSegment(byte[] buffer, int offset, int count)
		{
			CryptoHelpers.FillBytes(buffer, offset, count);
		}

		public static byte[] SignHashData(object key, byte[] hash, string hashName)
		{
			return CryptoHelpers.SignWithPlain(key, hash, hashName);
		}

		public static bool VerifySignature(object key, byte[] signature, byte[] hash, string hashName)
		{
			return CryptoHelpers.VerifySignature(key, signature, hash, hashName);
		}

		public static byte[] EncryptAsymmetric(RSAParameters key, byte[] data, bool oaep)
		{
			return CryptoHelpers.EncryptDsa(key, data, oaep);
		}

		public static byte[] DecryptAsymmetric(RSAParameters key, byte[] data, bool oaep)
		{
			return CryptoHelpers.EncryptDsaAlt(key, data, oaep);
		}

		/// <summary>
		/// The magnitude bytes of a non-negative number, without the sign byte.
		/// </summary>
		public static byte[] GetUnsignedBytes(BigNumber4 value)
		{
			return StripLeadingZero(value.ToByteArray());
		}

		public static byte[] StripLeadingZero(byte[] bytes)
		{
			return CryptoHelpers.NormalizeBigInt(bytes);
		}

		public static byte[] AddLeadingZero(byte[] bytes)
		{
			return CryptoHelpers.PadPositive(bytes);
		}

		public static bool IsValidKeySize(KeySizes[] sizes, int bits)
		{
			return CryptoHelpers.IsValidKeySize(sizes, bits);
		}

		public static void ValidateKeySizes(KeySizes[] sizes)
		{
			CryptoHelpers.ValidateKeySizes(sizes);
		}

		/// <summary>
		/// A probable prime p with min &lt;= p &lt;= max and p = residue (mod modulus), drawn at
		/// random; null when the range holds none (CryptoHelpers.GenerateKeyPart over BigNumber4).
		/// </summary>
		public static BigNumber4 ModPowBlinded(BigNumber4 min, BigNumber4 max, BigNumber4 residue, BigNumber4 modulus, Random random)
		{
			BigNumber4 candidate;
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
				BigNumber4 span = max.Subtract(min);
				do
				{
					candidate = new BigNumber4(span.BitLength(), random);
				}
				while (candidate.CompareTo(span) > 0);
				candidate = candidate.Add(min);
				BigNumber4 limit = candidate.Add(modulus.Multiply(BigNumber4.ValueOf(max.BitLength())));
				if (limit.CompareTo(max) > 0)
				{
					limit = max;
				}
				candidate = SearchPrime(candidate, limit, residue, modulus);
			}
			while (candidate == null);
			return candidate;
		}

		private static BigNumber4 SearchPrime(BigNumber4 min, BigNumber4 max, BigNumber4 residue, BigNumber4 modulus)
		{
			BigNumber4 divisor = residue.Gcd(modulus);
			BigNumber4 two = BigNumber4.ValueOf(2L);
			if (!divisor.Equals(BigNumber4.One))
			{
				return min.CompareTo(divisor) <= 0 && divisor.CompareTo(max) <= 0 ? divisor : null;
			}
			// An odd modulus is doubled, with the residue moved to the odd one of its two lifts.
			if (modulus.TestBit(0))
			{
				return SearchPrime(min, max, BigNumber4.One.Subtract(residue).Mod(two).Multiply(modulus).Add(residue), modulus.Multiply(two));
			}
			min = residue.Subtract(min).Mod(modulus).Add(min);
			if (min.CompareTo(max) == 1)
			{
				return null;
			}
			// The progression min, min + modulus, ... is walked in order, as PrimeSieve hands it out
			// with the multiples of small primes left out.
			for (BigNumber4 candidate = min; candidate.CompareTo(max) <= 0; candidate = candidate.Add(modulus))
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
