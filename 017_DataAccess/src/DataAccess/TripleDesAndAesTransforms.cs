using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class TripleDesTransform : BlockModeTransform
	{
		private uint[] firstKeys;

		private CipherContext keyContext = new CipherContext();

		internal TripleDesTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			firstKeys = new uint[32];
			keyContext.secondKeySchedule = new uint[32];
			XteaKeyLoader.ExpandKey(key, 0, firstKeys);
			XteaKeyLoader.ExpandKey(key, 8, keyContext.secondKeySchedule);
			// A 24-byte key gives three independent schedules. Any other length reuses the first
			// schedule as the third, so 16 bytes act as two-key K1-K2-K1.
			if (key.Length == 24)
			{
				keyContext.thirdKeySchedule = new uint[32];
				XteaKeyLoader.ExpandKey(key, 16, keyContext.thirdKeySchedule);
			}
			else
			{
				// This shares the array rather than copying it, so the first and third schedules
				// are the same object.
				keyContext.thirdKeySchedule = firstKeys;
			}
			IsReusable = true;
			AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB run the block function on the feedback block and XOR its output with the
			// data, so they always take this branch whether the transform is encrypting or
			// decrypting.
			bool useForward = Mode == CipherMode.CFB || Mode == CipherMode.OFB;
			if (useForward)
			{
				DesCore.DecryptBlock(ChainBlock, firstKeys, keyContext.secondKeySchedule, keyContext.thirdKeySchedule);
			}
			else
			{
				DesCore.EncryptBlock(ChainBlock, firstKeys, keyContext.secondKeySchedule, keyContext.thirdKeySchedule);
			}
		}
	}
	internal sealed class DesCore : XteaSymmetricAlgorithm
	{
		internal sealed class LoggerHolder
		{
			internal MelmeTro.core.DaemonLogger Logger;
		}

		internal static void DecryptBlock(byte[] src, uint[] encrypt, uint[] key_Left, uint[] key_Right)
		{
			uint[] work = new uint[2];
			int n = 0;
			for (int m = 0; m < 2; m++)
			{
				// Each 8-byte block is read as two little-endian words. For example, bytes 01 02
				// 03 04 become 0x04030201.
				work[m] = (uint)((src[n++] & 0xFF) | ((src[n++] << 8) & 0xFF00) | ((src[n++] << 16) & 0xFF0000)) | (uint)(((int)src[n++] << 24) & -16777216);
			}
			XteaKeyLoader.EncryptWords(work, encrypt);
			XteaKeyLoader.DecryptWords(work, key_Left);
			XteaKeyLoader.EncryptWords(work, key_Right);
			n = 0;
			for (int m = 0; m < 2; m++)
			{
				// The result is written back little-endian into the same array, so the caller's
				// block is overwritten in place.
				src[n++] = (byte)work[m];
				src[n++] = (byte)(work[m] >> 8);
				src[n++] = (byte)(work[m] >> 16);
				src[n++] = (byte)(work[m] >> 24);
			}
		}

		internal static void EncryptBlock(byte[] src, uint[] encrypt, uint[] key_Left, uint[] key_Right)
		{
			uint[] work = new uint[2];
			int n = 0;
			for (int m = 0; m < 2; m++)
			{
				work[m] = (uint)((src[n++] & 0xFF) | ((src[n++] << 8) & 0xFF00) | ((src[n++] << 16) & 0xFF0000)) | (uint)(((int)src[n++] << 24) & -16777216);
			}
			// Encryption applies the schedules in the reverse order of DecryptBlock, with the
			// opposite operation at each step, so the two calls undo each other.
			XteaKeyLoader.DecryptWords(work, key_Right);
			XteaKeyLoader.EncryptWords(work, key_Left);
			XteaKeyLoader.DecryptWords(work, encrypt);
			n = 0;
			for (int m = 0; m < 2; m++)
			{
				src[n++] = (byte)work[m];
				src[n++] = (byte)(work[m] >> 8);
				src[n++] = (byte)(work[m] >> 16);
				src[n++] = (byte)(work[m] >> 24);
			}
		}
	}
	internal class AesProvider : CipherAlgorithmBase
	{
		public AesProvider()
		{
			// Key sizes run from 128 to 256 bits in 8-bit steps, and the block size is fixed at
			// 128.
			LegalKeySizesValue = new KeySizes[1] { new KeySizes(128, 256, 8) };
			LegalBlockSizesValue = new KeySizes[1] { new KeySizes(128, 128, 0) };
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new AesDecryptTransform(key, iv, ModeValue, PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new AesEncryptTransform(key, iv, ModeValue, PaddingValue);
		}

		public override void GenerateKey()
		{
			ApplyKeyBytes(CryptoHelper.CreateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV length comes from the feedback size, which is 128 bits, giving 16 bytes and
			// so one full block.
			ApplyIvBytes(CryptoHelper.CreateRandomBytes(FeedbackSizeValue / 8));
		}

		public override void ApplyKeyBytes(byte[] rgbKey)
		{
			base.ApplyKeyBytes(rgbKey);
		}
	}
	internal sealed class AesEncryptTransform : CipherModeTransform
	{
		private uint[] roundKeys = new uint[40];

		private RemoteFileStream.WordBuffer wordBuffer = new RemoteFileStream.WordBuffer();

		internal AesEncryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			wordBuffer.Table = new uint[1024];
			AesCore.ExpandTwofishKey(key, roundKeys, wordBuffer.Table);
			IsReusable = true;
			AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			AesCore.TwofishEncryptBlock(ChainBlock, roundKeys, wordBuffer.Table);
		}
	}
	internal sealed class AesDecryptTransform : BlockModeTransform
	{
		private uint[] roundKeys = new uint[40];

		private uint[] tables = new uint[1024];

		internal AesDecryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			AesCore.ExpandTwofishKey(key, roundKeys, tables);
			IsReusable = true;
			AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			bool useForward = Mode == CipherMode.CFB || Mode == CipherMode.OFB;
			// ECB and CBC use the inverse cipher here, while CFB and OFB need the forward one.
			if (!useForward)
			{
				AesCore.TwofishDecryptBlock(ChainBlock, roundKeys, tables);
			}
			else
			{
				AesCore.TwofishEncryptBlock(ChainBlock, roundKeys, tables);
			}
		}
	}
}
