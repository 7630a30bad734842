/*
 * Implements a symmetric cipher in which both the encryptor and the decryptor XOR each 8-byte
 * chain block with bytes drawn from an Rc4RandomGenerator2 keyed with the caller's key. TeaCipher2
 * sets the defaults and builds the transforms, and XorMaskHelper applies the mask. Decryption runs
 * the same XOR path, so output round-trips only when both generators get the same key and draw
 * bytes in the same order.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal class TeaCipher2 : CipherAlgorithmBase
	{
		public TeaCipher2()
		{
			LegalKeySizesValue = new KeySizes[1] { new KeySizes(8, 2048, 8) };
			LegalBlockSizesValue = new KeySizes[1] { new KeySizes(8, 2048, 8) };
			// The 64-bit block matches the 8-byte block size passed to both transform base
			// constructors.
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// Converts bits to bytes, so the default 128-bit key gives 16 random bytes.
			ApplyKeyBytes(CryptoHelper.CreateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV length comes from the feedback size: 64 / 8 = 8 bytes, one block.
			ApplyIvBytes(CryptoHelper.CreateRandomBytes(FeedbackSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new TeaDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new TeaEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
		}
	}

	internal sealed class TeaEncryptor : CipherModeTransform
	{
		private Rc4RandomGenerator2 randomGenerator = new Rc4RandomGenerator2();

		internal TeaEncryptor(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
			: base(rgbIV, 8, 8, mode, padding)
		{
			// The generator is keyed once per transform, so its stream carries on from block to
			// block.
			randomGenerator.ScheduleKey(rgbKey);
			IsPrimed = true;
			IsReusable = true;
			AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			XorMaskHelper.XorWithRandom(ChainBlock, randomGenerator);
		}
	}

	internal sealed class TeaDecryptor : BlockModeTransform
	{
		private Rc4RandomGenerator2 randomGenerator;

		internal TeaDecryptor(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
			: base(rgbIV, 8, 8, mode, padding)
		{
			randomGenerator = new Rc4RandomGenerator2();
			randomGenerator.ScheduleKey(rgbKey);
			IsPrimed = true;
			IsReusable = true;
			AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// Identical to encryption, because XOR with the same mask sequence undoes itself.
			XorMaskHelper.ApplyRandomMask(ChainBlock, randomGenerator);
		}
	}
}
namespace DataAccess
{
	internal sealed class XorMaskHelper : TeaCipher2
	{
		internal static void XorWithRandom(byte[] buf1, Rc4RandomGenerator2 generator)
		{
			object obj;
			// The mask buffer matches the block length, so every byte of the block is XORed.
			obj = new byte[buf1.Length];
			NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(generator, obj as byte[], 711, 695);
			for (int i = 0; i < buf1.Length; i++)
			{
				buf1[i] ^= (obj as byte[])[i];
			}
		}

		internal static void ApplyRandomMask(byte[] buf1, Rc4RandomGenerator2 generator)
		{
			XorWithRandom(buf1, generator);
		}

		internal sealed class MaskState
		{
			internal TdsPacketWriter state;
		}
	}
}
