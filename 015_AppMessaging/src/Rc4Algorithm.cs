/*
 * Sets up an RC4 cipher object with a 128-bit default key and 64-bit block and feedback sizes,
 * fills random keys and IVs, and builds codecs. CreateEncryptor returns an Rc4Decryptor and
 * CreateDecryptor an Rc4Encryptor; both get the key, IV, mode and padding but no sizes.
 */
namespace App.Messaging
{
    internal class Rc4Algorithm : CipherAlgorithmBase
    {
        public Rc4Algorithm()
        {
            // Keys may be 8 to 2048 bits long, in 8-bit steps.
            base.legalKeySizes = new KeySizes[] { new KeySizes(8, 2048, 8) };
            base.legalBlockSizes = new KeySizes[] { new KeySizes(8, 2048, 8) };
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

        public override IStreamCodec CreateDecryptor(byte[] key, byte[] iv)
        {
            return new Rc4Encryptor(key, iv, mode, padding);
        }

        public override IStreamCodec CreateEncryptor(byte[] key, byte[] iv)
        {
            return new Rc4Decryptor(key, iv, mode, padding);
        }
    }
}
