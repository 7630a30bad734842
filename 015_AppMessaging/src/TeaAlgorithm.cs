/*
 * Implements the TEA 64-bit block cipher and several key-derivation functions built on hashes and
 * HMACs. TeaAlgorithm holds the settings, and its factories hand key, IV, mode, padding, round
 * count and feedback size to TeaEncryptor or TeaDecryptor. These expand the key once with
 * TeaCore.LoadKey and run TeaCore on each 8-byte work block in place. KeyDerivation2 stretches a
 * secret and a seed into any requested number of bytes by chaining HMAC or plain hash calls until
 * the output is full.
 */
using System;

namespace App.Messaging
{
	internal class TeaAlgorithm : CipherAlgorithmBase
	{
		int rounds = 64;

		/// <summary>
		/// The defaults give 64 rounds, a 128-bit key and a 64-bit block. GenerateKey and
		/// GenerateIV read keySize and blockSize, so they produce 16 and 8 random bytes.
		/// </summary>
		public TeaAlgorithm()
		{
			legalKeySizes = new KeySizes[1] {
				new KeySizes(128, 128, 0)
			};
			legalBlockSizes = new KeySizes[1] {
				new KeySizes(64, 64, 0)
			};
			rounds = 64;
			blockSize = 64;
			feedbackSize = 64;
			keySize = 128;
			mode = CipherMode2.y;
			padding = CacheLevel.None;
		}

		public override void GenerateKey()
		{
			SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptographyHelper.GenerateRandomBytes(blockSize / 8));
		}

		/// <summary>
		/// There is no range check. The count is copied into each codec when it is created, so a
		/// later change does not affect existing codecs, and the encryptor and decryptor must be
		/// built with the same value.
		/// </summary>
		public void SetRounds(int count)
		{
			rounds = count;
		}

		public override IStreamCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new TeaDecryptor(rgbKey, rgbIV, mode, padding, rounds, feedbackSize);
		}

		public override IStreamCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new TeaEncryptor(rgbKey, rgbIV, mode, padding, rounds, feedbackSize);
		}
	}

	// A wrapper class around TEA implementation for use with .NET SymmetricAlgorithm class
	internal sealed class TeaEncryptor : EncryptModeBase
	{
		uint[] keySchedule = new uint[4];
		int rounds = 32;

		/// <summary>
		/// The rounds initializer is overwritten here, so the count always comes from the caller,
		/// normally the algorithm object.
		/// </summary>
		internal TeaEncryptor(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int roundCount, int feedbackSize) : base(iv, 8, 8, cipherMode2, paddingMode, feedbackSize)
		{
			TeaCore.LoadKey(key, keySchedule);
			rounds = roundCount;
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			TeaCore.EncryptBlock(workBlock, keySchedule, rounds);
		}
	}

	// A wrapper class around TEA implementation for use with .NET SymmetricAlgorithm class
	internal sealed class TeaDecryptor : DecryptModeBase
	{
		uint[] keySchedule = new uint[4];
		int rounds = 32;

		internal TeaDecryptor(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int roundCount, int feedbackSize) : base(iv, 8, 8, cipherMode2, paddingMode, feedbackSize)
		{
			TeaCore.LoadKey(key, keySchedule);
			rounds = roundCount;
			reusable = true;
			multiBlock = true;

		}
		
		protected override void DecryptBlock()
		{
			// For the r and w modes, the forward TEA function runs even when decrypting; every
			// other mode uses the inverse.
			if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w)
			{
				TeaCore.EncryptBlock(workBlock, keySchedule, rounds);
			}
			else
			{
				TeaCore.DecryptBlock(workBlock, keySchedule, rounds);
			}
		}
	}
	
	internal sealed class TeaCore : TeaAlgorithm
	{
		/// <summary>
		/// This is a big-endian read: bytes 01 02 03 04 at offset give 0x01020304. Four readable
		/// bytes are needed from offset onward.
		/// </summary>
		private static uint ReadUInt32(byte[] buffer, int offset)
		{
			return (uint) buffer[offset]     << 24 & (uint)0xFF000000 |
				   (uint) buffer[(offset+1)] << 16 & (uint)0x00FF0000 |
				   (uint) buffer[(offset+2)] << 8  & (uint)0x0000FF00 |
				   (uint) buffer[(offset+3)]       & (uint)0x000000FF;
		}

		private static void WriteUInt32(uint value, byte[] buffer, int offset)
		{
			buffer[offset]   =  (byte)(value >> 24);
			buffer[offset+1] =  (byte)(value >> 16);
			buffer[offset+2] =  (byte)(value >> 8);
			buffer[offset+3] =  (byte)(value);
		}

		/// <summary>
		/// Reads the first 16 bytes of key as four big-endian words. A shorter key throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal static void LoadKey(byte[] key, uint[] keySchedule)
		{
			for (int i = 0; i < 4; i++)
			{
				keySchedule[i] = ReadUInt32(key, i * 4);
			}
		}

		internal static void EncryptBlock(byte[] buf, uint[] key, int rounds)
		{
			/* TEA Encryption */
			uint delta = 0x9e3779b9; // Magic number derived from the Golden Ratio
			uint sum = 0;
			uint y    = ReadUInt32(buf, 0);
			uint z    = ReadUInt32(buf, 4);

			// Each round adds delta to sum with uint wrap-around, updates y from z, and then
			// updates z from the new y.
			for (int i = 0; i < rounds; i++)
			{
				sum += delta;
				y += ((z << 4) + key[0]) ^ (z + sum) ^ ((z >> 5) + key[1]);
				z += ((y << 4) + key[2]) ^ (y + sum) ^ ((y >> 5) + key[3]);
			}
			WriteUInt32(y, buf, 0);
			WriteUInt32(z, buf, 4);
		}

		internal static void DecryptBlock(byte[] buf, uint[] key, int rounds)
		{
			/* TEA Decryption  */
			uint delta = 0x9e3779b9; // Magic number derived from the Golden Ratio
			// Sum must start where encryption ended, at delta times rounds modulo 2^32. For 32
			// rounds both branches give 0xC6EF3720; for the default 64 rounds it is 0x8DDE6E40.
			// The product is a long that the cast truncates.
			uint sum = (uint)((rounds==32) ? 0xC6EF3720 : delta*rounds); /* the value of sum varies on number of rounds  */
			uint y    = ReadUInt32(buf, 0);
			uint z    = ReadUInt32(buf, 4);

			// Reverses encryption step by step: z is undone first with the current sum, then y,
			// and then sum steps back by delta.
			for (int i = 0; i < rounds; i++)
			{
				z -= ((y << 4) + key[2]) ^ (y + sum) ^ ((y >> 5) + key[3]);
				y -= ((z << 4) + key[0]) ^ (z + sum) ^ ((z >> 5) + key[1]);
				sum -= delta;
			}
			WriteUInt32(y, buf, 0);
			WriteUInt32(z, buf, 4);
		}
	}

	internal sealed class KeyDerivation2
	{
		public static byte[] HmacPrfA(byte[] secret, byte[] seed, int length)
		{
			return PHash(new HmacSha256(secret), seed, length);
		}

		public static byte[] HmacPrfB(byte[] secret, byte[] seed, int length)
		{
			return PHash(new HmacSha384(secret), seed, length);
		}

		/// <summary>
		/// The secret is split into two halves of ceil(length/2) bytes, and an odd length shares
		/// the middle byte: 5 bytes gives bytes 0-2 and 2-4. The first half keys an MD5 HMAC and
		/// the second a SHA-1 HMAC. Both expand the seed to length, and the two results are XORed
		/// byte by byte.
		/// </summary>
		public static byte[] TlsPrf(byte[] secret, byte[] seed, int length)
		{
			int count = secret.Length;
			int half = (int)System.Math.Ceiling(((double)count) / 2);
			byte[] first = new byte[half];
			byte[] last  = new byte[half];

			System.Array.Copy(secret, 0, first, 0, half);
			System.Array.Copy(secret, count - half, last, 0, half);

			HmacBase2 hasher1 = new HmacMd53(first);
			HmacBase2 hasher2 = new HmacSha1(last);

			byte[] out1 = PHash(hasher1, seed, length);
			byte[] out2 = PHash(hasher2, seed, length);

			byte[] output = new Byte[out1.Length];
			for (int n = 0; n < output.Length; n++)
			{
				output[n] = (byte)(out1[n] ^ out2[n]);
			}
			return output;
		}

		/// <summary>
		/// Round k fills the prefix with k copies of the letter 'A'+k-1 (A, BB, CCC). SHA-1 is
		/// given that prefix, the secret and the seed, and MD5 is then given the secret and that
		/// SHA-1 digest. Up to 16 bytes are appended per round, so 40 bytes take three rounds
		/// copying 16, 16 and 8.
		/// </summary>
		public static byte[] DeriveKeyBytes(byte[] secret, byte[] seed, int length)
		{
			HashAlgorithmBase hash1 = HashAlgorithmBase.Create("MD5");
			HashAlgorithmBase hash2 = HashAlgorithmBase.Create("SHA1");
			byte letter = (byte)'A';
			byte[] output = new byte[length];
			byte[] prefix = new byte[100];
			int prefixSize = 1;
			int remainingBytes = output.Length;
			int outputOffset = 0;

			while(remainingBytes > 0)
			{
				for (int n = 0; n < prefixSize; n++)
				{
					prefix[n] = letter;
				}

				hash2.Initialize();
				hash2.Transform(prefix, 0, prefixSize, prefix, 0);
				hash2.Transform(secret, 0, secret.Length, secret, 0);
				hash2.Process(seed, 0, seed.Length);
				byte[] hash2_value = CryptographyHelper.GetHashDigestBytes(hash2);

				hash1.Initialize();
				hash1.Transform(secret, 0, secret.Length, secret, 0);
				hash1.Process(hash2_value, 0, hash2_value.Length);
				byte[] hash1_value = CryptographyHelper.GetHashDigestBytes(hash1);
				
				int copyCount = System.Math.Min(hash1_value.Length, remainingBytes);
				System.Array.Copy(hash1_value, 0, output, outputOffset, copyCount);
				remainingBytes -= copyCount;
				outputOffset   += copyCount;
				prefixSize++;
				letter++;
			}
			return output;
		}

		/// <summary>
		/// prev starts as the seed, and each round replaces it with HMAC(prev). Each output chunk
		/// is the HMAC of that new value followed by the seed. With a 32-byte HMAC and length 48,
		/// two rounds copy 32 and then 16 bytes.
		/// </summary>
		private static byte[] PHash(HmacBase2 hmac, byte[] seed, int length)
		{
			byte[] output = new byte[length];
			byte[] prev = seed;
			
			// HashSize is divided by 8 to size the front slot of prefix that receives each HMAC
			// result; the seed sits after that slot.
			int hashSize = hmac.HashSize / 8;

			byte[] prefix = new byte[hashSize + seed.Length];
			System.Array.Copy(seed, 0, prefix, hashSize, seed.Length);

			int leftToDo = length;
			int populated = 0;

			while (leftToDo > 0)
			{
				// The clone keeps tmp separate from the array ComputeHash returns, because tmp is
				// still needed after the next ComputeHash call.
				byte[] tmp = (byte[])hmac.ComputeHash(prev).Clone();
	
				System.Array.Copy(tmp, 0, prefix, 0, tmp.Length);
				byte[] next = (byte[])hmac.ComputeHash(prefix).Clone();

				int min = System.Math.Min(next.Length, leftToDo);
				System.Array.Copy(next, 0, output, populated, min);
				populated += min;
				leftToDo  -= min;
				prev = tmp;
			}
			return output; 
		}

	}

	internal sealed class HmacMd53 : HmacBase2
	{
		public HmacMd53(byte[] key) : base("MD5", key)
		{}

		/// <summary>
		/// Overrides how the MD5 inner hash is built, taking it from
		/// CryptographyHelper.CreateTlsHashAlgorithm.
		/// </summary>
		protected override HashAlgorithmBase CreateInnerHash(string name)
		{
			return CryptographyHelper.CreateTlsHashAlgorithm(name);
		}
	}

}
