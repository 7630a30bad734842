using System;
using System.Numerics;
using System.Security.Cryptography;

namespace App.Messaging
{
	/// <summary>
	/// The Diffie-Hellman key exchange of TLS over a prime field, and the base of the elliptic
	/// curve exchange (EcdhKeyExchange). The groups are those of RFC 7919 (ffdhe2048 to
	/// ffdhe8192, named 256 to 260); a group can also come from the peer (SetModulus and
	/// SetGenerator). Values go in and out as unsigned big-endian bytes.
	/// </summary>
	internal class KeyAgreement
	{
		/// <summary>The size of the key: the modulus bits (the coordinate bytes for a curve).</summary>
		public int KeySizeBits;

		/// <summary>The named group in use (a TLS group id).</summary>
		public int ExactSizeBits;

		private BigInteger modulus;

		private BigInteger generator;

		private BigInteger privateValue;

		private BigInteger publicValue;

		private BigInteger remoteValue;

		private BigInteger sharedSecret;

		/// <summary>An elliptic curve exchange.</summary>
		public static KeyAgreement CreateStandardAgreement()
		{
			return new EcdhKeyExchange();
		}

		/// <summary>A prime field exchange whose group is chosen with ConfigureGroup.</summary>
		public static KeyAgreement CreateSwappedAgreement()
		{
			return new KeyAgreement();
		}

		/// <summary>A prime field exchange whose group the peer gives.</summary>
		public static KeyAgreement CreateDirectAgreement()
		{
			return new KeyAgreement();
		}

		public int GetKeySizeBits()
		{
			return KeySizeBits;
		}

		public int GetExactSizeBits()
		{
			return ExactSizeBits;
		}

		/// <summary>
		/// Takes the named group (256 to 260) or, when named is false, the RFC 7919 group of at
		/// least the given number of bits (ffdhe2048 for anything up to 2048), and makes a key
		/// pair in it.
		/// </summary>
		public void ConfigureGroup(bool export, int group, bool named)
		{
			int bits;
			if (named)
			{
				int index = group - 256;
				if (index < 0 || index >= FfdheBits.Length)
				{
					throw new CryptoException("Unsupported Diffie-Hellman group: " + group + ".");
				}
				bits = FfdheBits[index];
				ExactSizeBits = group;
			}
			else
			{
				int index = 0;
				while (index < FfdheBits.Length - 1 && FfdheBits[index] < group)
				{
					index++;
				}
				bits = FfdheBits[index];
				ExactSizeBits = 256 + index;
			}
			modulus = FfdhePrime(bits);
			generator = 2;
			KeySizeBits = bits;
			GeneratePrivateValue(ExactSizeBits);
		}

		public void SetModulus(byte[] value)
		{
			modulus = FromUnsigned(value);
			KeySizeBits = BitLength(modulus);
		}

		public void SetGenerator(byte[] value)
		{
			generator = FromUnsigned(value);
		}

		public byte[] GetModulusBytes()
		{
			return ToUnsigned(modulus, 0);
		}

		public byte[] GetGeneratorBytes()
		{
			return ToUnsigned(generator, 0);
		}

		/// <summary>The peer's public value.</summary>
		public virtual void SetRemoteValueBytes(byte[] encoded)
		{
			remoteValue = FromUnsigned(encoded);
		}

		public virtual byte[] ExportPublicValue()
		{
			return ToUnsigned(publicValue, 0);
		}

		/// <summary>The public value padded with zeros to the length of the modulus.</summary>
		public virtual byte[] GetPublicValuePadded()
		{
			return ToUnsigned(publicValue, ModulusLength());
		}

		public virtual void StorePublicValue(BigNumber2 info)
		{
			publicValue = FromUnsigned(info.ToByteArray());
		}

		public virtual void StoreRemoteValue(BigNumber2 info)
		{
			remoteValue = FromUnsigned(info.ToByteArray());
		}

		public virtual void ComputeSharedSecret()
		{
			sharedSecret = BigInteger.ModPow(remoteValue, privateValue, modulus);
		}

		/// <summary>A new private value and its public value, in the group set before.</summary>
		public virtual void GeneratePrivateValue(int namedGroup)
		{
			byte[] random = new byte[ModulusLength() + 8];
			using (RandomNumberGenerator generatorSource = RandomNumberGenerator.Create())
			{
				generatorSource.GetBytes(random);
			}
			privateValue = FromUnsigned(random) % (modulus - 3) + 2;
			publicValue = BigInteger.ModPow(generator, privateValue, modulus);
		}

		public void RegenerateKeyPair()
		{
			GeneratePrivateValue(ExactSizeBits);
		}

		/// <summary>The shared secret without leading zeros (TLS 1.2 and before).</summary>
		public virtual byte[] GetSharedSecretBytes()
		{
			ComputeSharedSecret();
			return ToUnsigned(sharedSecret, 0);
		}

		/// <summary>The shared secret padded to the length of the modulus (TLS 1.3).</summary>
		public virtual byte[] GetSharedSecretPadded()
		{
			return ToUnsigned(sharedSecret, ModulusLength());
		}

		private int ModulusLength()
		{
			return (BitLength(modulus) + 7) / 8;
		}

		private static readonly int[] FfdheBits = new int[] { 2048, 3072, 4096, 6144, 8192 };

		private static readonly long[] FfdheAdjust = new long[] { 560316, 2625351, 5736041, 15705020, 10965728 };

		/// <summary>
		/// The RFC 7919 prime of the size: 2^b - 2^(b-64) + (floor(2^(b-130) * e) + X) * 2^64 - 1,
		/// with e from its series and the X of the RFC.
		/// </summary>
		private static BigInteger FfdhePrime(int bits)
		{
			int precision = bits - 130;
			BigInteger one = BigInteger.One << (precision + 64);
			BigInteger sum = BigInteger.Zero;
			BigInteger term = one;
			for (int k = 1; !term.IsZero; k++)
			{
				sum += term;
				term /= k;
			}
			BigInteger e = sum >> 64;
			long adjust = FfdheAdjust[Array.IndexOf(FfdheBits, bits)];
			return (BigInteger.One << bits) - (BigInteger.One << (bits - 64)) + ((e + adjust) << 64) - 1;
		}

		private static int BitLength(BigInteger value)
		{
			byte[] bytes = ToUnsigned(value, 0);
			if (bytes.Length == 0)
			{
				return 0;
			}
			int bits = bytes.Length * 8;
			for (int mask = 0x80; mask > 0 && (bytes[0] & mask) == 0; mask >>= 1)
			{
				bits--;
			}
			return bits;
		}

		private static BigInteger FromUnsigned(byte[] bigEndian)
		{
			byte[] littleEndian = new byte[bigEndian.Length + 1];
			for (int index = 0; index < bigEndian.Length; index++)
			{
				littleEndian[index] = bigEndian[bigEndian.Length - 1 - index];
			}
			return new BigInteger(littleEndian);
		}

		/// <summary>Unsigned big-endian bytes, left-padded with zeros to length when it is larger.</summary>
		private static byte[] ToUnsigned(BigInteger value, int length)
		{
			byte[] littleEndian = value.ToByteArray();
			int size = littleEndian.Length;
			while (size > 0 && littleEndian[size - 1] == 0)
			{
				size--;
			}
			byte[] bigEndian = new byte[Math.Max(size, length)];
			for (int index = 0; index < size; index++)
			{
				bigEndian[bigEndian.Length - 1 - index] = littleEndian[index];
			}
			return bigEndian;
		}
	}
}
