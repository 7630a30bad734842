using System;

namespace App.Messaging
{
	/// <summary>
	/// XXTEA (corrected Block TEA) with a 128-bit key and a block of any whole number of 32-bit
	/// words from two up; 6 + 52/n passes over the n words. Words are read big-endian, as in the
	/// TEA classes.
	/// </summary>
	internal class XxteaSymmetric : CipherAlgorithmBase
	{
		private const uint Delta = 0x9E3779B9;

		public XxteaSymmetric()
		{
			legalKeySizes = new KeySizes[1] {
				new KeySizes(128, 128, 0)
			};
			legalBlockSizes = new KeySizes[1] {
				new KeySizes(64, 65536, 32)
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

		public override IStreamCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new XxteaDecryptor(rgbKey, rgbIV, mode, padding, blockSize / 8, feedbackSize);
		}

		public override IStreamCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new XxteaEncryptor(rgbKey, rgbIV, mode, padding, blockSize / 8, feedbackSize);
		}

		private static uint Mix(uint y, uint z, uint sum, uint[] key, int p, uint e)
		{
			return (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (key[(p & 3) ^ e] ^ z));
		}

		private static uint[] ReadWords(byte[] block)
		{
			uint[] v = new uint[block.Length / 4];
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = XteaSymmetric.ReadUInt32(block, i * 4);
			}
			return v;
		}

		private static void WriteWords(uint[] v, byte[] block)
		{
			for (int i = 0; i < v.Length; i++)
			{
				XteaSymmetric.WriteUInt32(v[i], block, i * 4);
			}
		}

		/// <summary>
		/// Encrypts the whole array in place as one block; its length must be a multiple of 4 and at
		/// least 8.
		/// </summary>
		internal static void EncryptBlock(byte[] block, uint[] key)
		{
			uint[] v = ReadWords(block);
			int n = v.Length;
			uint sum = 0;
			uint z = v[n - 1];
			uint y;
			for (int q = 6 + 52 / n; q > 0; q--)
			{
				sum += Delta;
				uint e = (sum >> 2) & 3;
				int p;
				for (p = 0; p < n - 1; p++)
				{
					y = v[p + 1];
					z = v[p] += Mix(y, z, sum, key, p, e);
				}
				y = v[0];
				z = v[n - 1] += Mix(y, z, sum, key, p, e);
			}
			WriteWords(v, block);
		}

		internal static void DecryptBlock(byte[] block, uint[] key)
		{
			uint[] v = ReadWords(block);
			int n = v.Length;
			int passes = 6 + 52 / n;
			uint sum = unchecked((uint)passes * Delta);
			uint y = v[0];
			uint z;
			for (int q = passes; q > 0; q--)
			{
				uint e = (sum >> 2) & 3;
				int p;
				for (p = n - 1; p > 0; p--)
				{
					z = v[p - 1];
					y = v[p] -= Mix(y, z, sum, key, p, e);
				}
				z = v[n - 1];
				y = v[0] -= Mix(y, z, sum, key, p, e);
				sum -= Delta;
			}
			WriteWords(v, block);
		}
	}

	internal sealed class XxteaEncryptor : EncryptModeBase
	{
		uint[] keySchedule;

		internal XxteaEncryptor(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int blockBytes, int feedbackSize) : base(iv, blockBytes, blockBytes, cipherMode2, paddingMode, feedbackSize)
		{
			keySchedule = XteaSymmetric.LoadKey(key);
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			XxteaSymmetric.EncryptBlock(workBlock, keySchedule);
		}
	}

	internal sealed class XxteaDecryptor : DecryptModeBase
	{
		uint[] keySchedule;

		internal XxteaDecryptor(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int blockBytes, int feedbackSize) : base(iv, blockBytes, blockBytes, cipherMode2, paddingMode, feedbackSize)
		{
			keySchedule = XteaSymmetric.LoadKey(key);
			reusable = true;
			multiBlock = true;
		}

		protected override void DecryptBlock()
		{
			// CFB and OFB use the block cipher as a keystream, so they run it forward.
			if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w)
			{
				XxteaSymmetric.EncryptBlock(workBlock, keySchedule);
			}
			else
			{
				XxteaSymmetric.DecryptBlock(workBlock, keySchedule);
			}
		}
	}
}
