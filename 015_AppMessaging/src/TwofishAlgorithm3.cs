/*
 * Twofish with a fixed 128-bit block and keys of 16 to 32 bytes. The algorithm class sets sizes
 * and defaults and feeds random keys and IVs through its validating setters. Each codec expands
 * the key once into 40 subkeys and a 1024-word table, then transforms its 16-byte work block in
 * place.
 */
namespace App.Messaging
{
	internal class TwofishAlgorithm3 : CipherAlgorithmBase
	{
		public TwofishAlgorithm3()
		{
			// The range allows every whole-byte length from 16 to 32; for example, 20 bytes (160
			// bits) passes.
			legalKeySizes = new KeySizes[1] {
				new KeySizes(128, 256, 8)
			};
			legalBlockSizes = new KeySizes[1] {
				new KeySizes(128, 128, 0)
			};
			blockSize = 128;
			feedbackSize = 128;
			keySize = 256;
			mode = CipherMode2.y;
			padding = CacheLevel.None;		
		}

		public override IStreamCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new TwofishDecryptor2(rgbKey, rgbIV, mode, padding, feedbackSize);
		}

		public override IStreamCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new TwofishEncryptor2(rgbKey, rgbIV, mode, padding, feedbackSize);
		}

		/// <summary>
		/// Draws keySize/8 bytes, which is 32 with the default, and goes through SetKey so the
		/// length is checked.
		/// </summary>
		public override void GenerateKey() {
			SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
		}

		/// <summary>
		/// SetIV then sets the feedback size to 128 bits from these 16 bytes.
		/// </summary>
		public override void GenerateIV() {
			SetIV(CryptographyHelper.GenerateRandomBytes(blockSize / 8));
		}

		public override void SetKey(byte[] value) {
			base.SetKey(value);
		}
	}

	internal sealed class TwofishEncryptor2 : EncryptModeBase {
		uint[] subKeys = new uint[40];
		uint[] sBoxes = new uint[1024];

		internal TwofishEncryptor2(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int feedbackSize) :
			base(iv, 16, 16, cipherMode2, paddingMode, feedbackSize)
		{
			TwofishAlgorithm2.ExpandKey(key, subKeys, sBoxes);
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			TwofishAlgorithm2.EncryptBlock(workBlock, subKeys, this.sBoxes);
		}
	}

	internal sealed class TwofishDecryptor2 : DecryptModeBase
	{
		uint[] subKeys = new uint[40];
		uint[] sBoxes = new uint[1024];
		
		internal TwofishDecryptor2(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int feedbackSize) :
			base(iv, 16, 16, cipherMode2, paddingMode, feedbackSize)
		{
			TwofishAlgorithm2.ExpandKey(key, subKeys, sBoxes);
			reusable = true;
			multiBlock = true;
		}
		
		protected override void DecryptBlock()
		{
			// Uses the same split as the Triple DES decryptor: modes r and w run the forward
			// transform.
			if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w) {
				TwofishAlgorithm2.EncryptBlock(workBlock, subKeys, sBoxes);
			}
			else {
				TwofishAlgorithm2.DecryptBlock(workBlock, subKeys, sBoxes);
			}
		}
	}	
}
