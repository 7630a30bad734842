/*
 * Holds Blowfish settings: a 64-bit block, key sizes from 1 to 448 bits, and defaults of a 128-bit
 * key, Summary mode and Pending padding. It creates BlowfishEncryptor and BlowfishDecryptor
 * objects with the current mode and padding.
 */
namespace App.Messaging
{
    internal class BlowfishAlgorithm : SymmetricCipherBase
    {
        public BlowfishAlgorithm()
        {
            this.legalKeySizes = new KeySizeRange[]
            {
                new KeySizeRange(1, 448, 1)
            };
            this.legalBlockSizes = new KeySizeRange[]
            {
                new KeySizeRange(64, 64, 0)
            };
            this.blockSize = 64;
            this.feedbackSize = 64;
            this.keySize = 128;
            this.cipherMode = ReportKind.Summary;
            this.paddingMode = ResultState.Pending;
            return;
        }

        public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv)
        {
            // Mode and padding are passed by value at creation, so changing them later affects
            // only codecs created afterwards.
            return new BlowfishDecryptor(key, iv, this.cipherMode, this.paddingMode);
        }

        public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv)
        {
            return new BlowfishEncryptor(key, iv, this.cipherMode, this.paddingMode);
        }

        public override void GenerateKey()
        {
            // Draws keySize/8 bytes, 16 for the default 128-bit key.
            this.SetKey(CryptoHelper.GenerateRandomBytes(this.keySize / 8));
            return;
        }

        public override void GenerateIV()
        {
            // The IV is feedbackSize/8 bytes, 8 by default, matching the 64-bit block.
            this.SetIV(CryptoHelper.GenerateRandomBytes(this.feedbackSize / 8));
            return;
        }

        public override void SetKey(byte[] key)
        {
            base.SetKey(key);
            return;
        }
    }
}
