/*
 * Configures a DES-style cipher with 64-bit blocks, CBC mode and no padding, and hands out
 * encryptor and decryptor transforms built with the current mode and padding. GenerateKey and
 * GenerateIV apply random bytes sized from the current key and feedback sizes, so each gives 8
 * bytes by default.
 */
using System.Security.Cryptography;
namespace DataAccess
{
    internal class DesAlgorithm2 : CipherAlgorithmBase
    {
        public DesAlgorithm2()
        {
            // Keys from 8 to 128 bits in 8-bit steps are accepted, even though the default key
            // size is 64.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(8, 128, 8) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }
        public override void GenerateKey()
        {
            ApplyKeyBytes(CryptoHelper.CreateRandomBytes(KeySizeValue / 8));
        }
        public override void GenerateIV()
        {
            ApplyIvBytes(CryptoHelper.CreateRandomBytes(FeedbackSizeValue / 8));
        }
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new DesDecryptor(key, iv, ModeValue, PaddingValue);
        }
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new DesEncryptor2(key, iv, ModeValue, PaddingValue);
        }
        static DesAlgorithm2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
