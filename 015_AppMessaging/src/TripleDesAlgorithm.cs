
/*
 * Triple-DES settings that build transforms with the current mode and padding, and pass each DES
 * key part to CheckWeakKey on SetKey.
 */
namespace App.Messaging
{
    internal class TripleDesAlgorithm : WeakKeyCipher
    {
        public TripleDesAlgorithm()
        {
            // 128 to 192 bits in steps of 64 allows only 16- or 24-byte keys.
            legalKeySizes = new KeySizeRange[] { new KeySizeRange(128, 192, 64) };
            keySize = 128;
        }

        public override IBlockCodec CreateDecryptor(byte[] keyBytes, byte[] iv)
        {
            return new TripleDesDecryptor(keyBytes, iv, cipherMode, paddingMode);
        }

        public override IBlockCodec CreateEncryptor(byte[] keyBytes, byte[] iv)
        {
            return new TripleDesEncryptor(keyBytes, iv, cipherMode, paddingMode);
        }

        public override void SetKey(byte[] keyBytes)
        {
            base.SetKey(keyBytes);
            WeakKeyCipher.CheckWeakKey(key, 0);
            WeakKeyCipher.CheckWeakKey(key, 8);
            // A 16-byte key has no third 8-byte part to check.
            if (key.Length == 24)
            {
                WeakKeyCipher.CheckWeakKey(key, 16);
            }
        }
    }
}
