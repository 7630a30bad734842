using System.Security.Cryptography;

namespace DataAccess
{
    internal class BlockCipher2 : SymmetricCipherBase
    {
        public BlockCipher2()
        {
            // Keys of 128, 192 or 256 bits are legal; the 64-bit step excludes others such as 160.
            LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(128, 256, 64)
            };
            LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            // Block and feedback sizes are both 128 bits, matching the only legal block size.
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            // Without padding, input to the transforms must be a whole number of 16-byte blocks.
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // With the default KeySizeValue of 256 this asks for 256 / 8 = 32 random bytes.
            this.SetKeyBytes(CryptoHelpers.CreateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // 128 / 8 = 16 bytes, one block, as CBC needs.
            this.SetIVBytes(CryptoHelpers.CreateRandomBytes(BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new CipherTransform(rgbKey, rgbIV, ModeValue, PaddingValue, FeedbackSizeValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new EncryptionTransform2(rgbKey, rgbIV, ModeValue, PaddingValue, FeedbackSizeValue);
        }
    }
}
