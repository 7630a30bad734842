
/*
 * Twofish settings with key and block limits and defaults, random key and IV generation, and
 * factories that build the transforms with the current mode and padding.
 */
namespace App.Messaging
{
    internal class TwofishAlgorithm : SymmetricCipherBase
    {
        public TwofishAlgorithm()
        {
            // Keys may be 128 to 256 bits in 8-bit steps, so 16 to 32 bytes; blocks are fixed at
            // 128 bits.
            legalKeySizes = new KeySizeRange[] { new KeySizeRange(128, 256, 8) };
            legalBlockSizes = new KeySizeRange[] { new KeySizeRange(128, 128, 0) };
            blockSize = 128;
            feedbackSize = 128;
            keySize = 256;
            cipherMode = ReportKind.Summary;
            paddingMode = ResultState.Pending;
        }

        public override IBlockCodec CreateDecryptor(byte[] keyBytes, byte[] iv)
        {
            return new TwofishDecryptor(keyBytes, iv, cipherMode, paddingMode);
        }

        public override IBlockCodec CreateEncryptor(byte[] keyBytes, byte[] iv)
        {
            return new TwofishEncryptor(keyBytes, iv, cipherMode, paddingMode);
        }

        public override void GenerateKey()
        {
            // keySize / 8 converts bits to bytes, so the default 256 yields a 32-byte key, which
            // goes through SetKey; GenerateIV likewise requests feedbackSize / 8 = 16 bytes.
            this.SetKey(CryptoHelper.GenerateRandomBytes(keySize / 8));
        }

        public override void GenerateIV()
        {
            SetIV(CryptoHelper.GenerateRandomBytes(feedbackSize / 8));
        }

        public override void SetKey(byte[] keyBytes)
        {
            base.SetKey(keyBytes);
        }
    }
}
