/*
 * Defines a block cipher whose legal key and block sizes run from 128 to 256 bits in 64-bit steps,
 * with defaults of a 128-bit block, a 256-bit key, CBC mode and no padding. It generates random
 * keys and IVs and hands its settings to separate encryptor and decryptor transforms.
 */
using System.Security.Cryptography;

namespace DataAccess
{
    internal class CbcCipher2 : CipherAlgorithmBase
    {
        public CbcCipher2()
        {
            LegalKeySizesValue = new KeySizes[] { new KeySizes( 128, 256, 64 ) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes( 128, 256, 64 ) };
            BlockSizeValue = 128;
            // Feedback starts equal to the block size; GenerateIV yields one full block: 16 bytes at the
            // default 128-bit block.
            FeedbackSizeValue = BlockSizeValue;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // Converts bits to bytes, so the default 256-bit key gives 32 random bytes.
            ApplyKeyBytes( CryptoHelper.CreateRandomBytes( KeySizeValue / 8 ) );
        }

        public override void GenerateIV()
        {
            ApplyIvBytes( CryptoHelper.CreateRandomBytes( BlockSizeValue / 8 ) );
        }

        public override ICryptoTransform CreateDecryptor( byte[] rgbKey, byte[] rgbIV )
        {
            // The block size is passed in bytes, 16 at the default 128 bits, and both transforms
            // get the same mode and padding.
            return new CipherDecryptor2( rgbKey, rgbIV, ModeValue, PaddingValue, BlockSizeValue / 8 );
        }

        public override ICryptoTransform CreateEncryptor( byte[] rgbKey, byte[] rgbIV )
        {
            return new CipherEncryptor3( rgbKey, rgbIV, ModeValue, PaddingValue, BlockSizeValue / 8 );
        }
    }
}
