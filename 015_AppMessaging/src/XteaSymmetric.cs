using System;

namespace App.Messaging
{
	/// <summary>
	/// XTEA with a 128-bit key and 64-bit block. Variant 1 runs Block TEA (the variable-length
	/// algorithm of the same 1997 paper) over the two words of the block instead. Words are read
	/// big-endian, as in the TEA classes.
	/// </summary>
	internal class XteaSymmetric : CipherAlgorithmBase, IXteaCipher
	{
		private const uint Delta = 0x9E3779B9;

		int rounds = 64;
		int variant;

		public XteaSymmetric()
		{
			legalKeySizes = new KeySizes[1] {
				new KeySizes(128, 128, 0)
			};
			legalBlockSizes = new KeySizes[1] {
				new KeySizes(64, 64, 0)
			};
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
		/// The number of cycles (each updates both halves); XTEA's usual count is 32. Block TEA
		/// takes its own count from the block length.
		/// </summary>
		public void SetRounds(int count)
		{
			rounds = count;
		}

		public void SetVariant(int value)
		{
			variant = value;
		}

		public override IStreamCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new XteaDecryptor(rgbKey, rgbIV, mode, padding, rounds, variant, feedbackSize);
		}

		public override IStreamCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new XteaEncryptor(rgbKey, rgbIV, mode, padding, rounds, variant, feedbackSize);
		}

		internal static uint ReadUInt32(byte[] buffer, int offset)
		{
			return (uint)buffer[offset] << 24 | (uint)buffer[offset + 1] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 3];
		}

		internal static void WriteUInt32(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		/// <summary>
		/// Reads the four key words big-endian; the key must have at least 16 bytes.
		/// </summary>
		internal static uint[] LoadKey(byte[] key)
		{
			uint[] words = new uint[4];
			for (int i = 0; i < 4; i++)
			{
				words[i] = ReadUInt32(key, i * 4);
			}
			return words;
		}

		internal static void EncryptBlock(byte[] block, uint[] key, int rounds, int variant)
		{
			if (variant == 1)
			{
				BlockTea(block, key, true);
				return;
			}
			uint v0 = ReadUInt32(block, 0);
			uint v1 = ReadUInt32(block, 4);
			uint sum = 0;
			for (int i = 0; i < rounds; i++)
			{
				v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
				sum += Delta;
				v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
			}
			WriteUInt32(v0, block, 0);
			WriteUInt32(v1, block, 4);
		}

		internal static void DecryptBlock(byte[] block, uint[] key, int rounds, int variant)
		{
			if (variant == 1)
			{
				BlockTea(block, key, false);
				return;
			}
			uint v0 = ReadUInt32(block, 0);
			uint v1 = ReadUInt32(block, 4);
			uint sum = unchecked(Delta * (uint)rounds);
			for (int i = 0; i < rounds; i++)
			{
				v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
				sum -= Delta;
				v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
			}
			WriteUInt32(v0, block, 0);
			WriteUInt32(v1, block, 4);
		}

		/// <summary>
		/// Block TEA: each word in turn gets the XTEA-style function of the word before it added,
		/// 6 + 52/n passes over the n words.
		/// </summary>
		private static void BlockTea(byte[] block, uint[] key, bool encrypt)
		{
			int n = block.Length / 4;
			uint[] v = new uint[n];
			for (int i = 0; i < n; i++)
			{
				v[i] = ReadUInt32(block, i * 4);
			}
			int passes = 6 + 52 / n;
			uint z;
			uint e;
			if (encrypt)
			{
				uint sum = 0;
				z = v[n - 1];
				for (int q = 0; q < passes; q++)
				{
					sum += Delta;
					e = (sum >> 2) & 3;
					for (int p = 0; p < n; p++)
					{
						z = v[p] += (((z << 4) ^ (z >> 5)) + z) ^ (key[(p & 3) ^ e] + sum);
					}
				}
			}
			else
			{
				uint sum = unchecked((uint)passes * Delta);
				for (int q = 0; q < passes; q++)
				{
					e = (sum >> 2) & 3;
					for (int p = n - 1; p > 0; p--)
					{
						z = v[p - 1];
						v[p] -= (((z << 4) ^ (z >> 5)) + z) ^ (key[(p & 3) ^ e] + sum);
					}
					z = v[n - 1];
					v[0] -= (((z << 4) ^ (z >> 5)) + z) ^ (key[e] + sum);
					sum -= Delta;
				}
			}
			for (int i = 0; i < n; i++)
			{
				WriteUInt32(v[i], block, i * 4);
			}
		}
	}

	internal sealed class XteaEncryptor : EncryptModeBase
	{
		uint[] keySchedule;
		int rounds;
		int variant;

		internal XteaEncryptor(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int roundCount, int variant, int feedbackSize) : base(iv, 8, 8, cipherMode2, paddingMode, feedbackSize)
		{
			keySchedule = XteaSymmetric.LoadKey(key);
			rounds = roundCount;
			this.variant = variant;
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			XteaSymmetric.EncryptBlock(workBlock, keySchedule, rounds, variant);
		}
	}

	internal sealed class XteaDecryptor : DecryptModeBase
	{
		uint[] keySchedule;
		int rounds;
		int variant;

		internal XteaDecryptor(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int roundCount, int variant, int feedbackSize) : base(iv, 8, 8, cipherMode2, paddingMode, feedbackSize)
		{
			keySchedule = XteaSymmetric.LoadKey(key);
			rounds = roundCount;
			this.variant = variant;
			reusable = true;
			multiBlock = true;
		}

		protected override void DecryptBlock()
		{
			// CFB and OFB use the block cipher as a keystream, so they run it forward.
			if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w)
			{
				XteaSymmetric.EncryptBlock(workBlock, keySchedule, rounds, variant);
			}
			else
			{
				XteaSymmetric.DecryptBlock(workBlock, keySchedule, rounds, variant);
			}
		}
	}
}
