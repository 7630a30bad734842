/*
 * Codec that Rc4Algorithm.CreateEncryptor builds. It keys its own Rc4KeyStream once and XORs each
 * work block with the next keystream bytes, so the stream position carries across blocks.
 */
namespace App.Messaging
{
    internal sealed class Rc4Decryptor : EncryptModeBase
    {
        private Rc4KeyStream keyStream = new Rc4KeyStream();

        internal Rc4Decryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding)
            : base(iv, 8, 8, mode, padding, 8)
        {
            keyStream.Initialize(key);
            bypassMode = true;
            reusable = true;
            multiBlock = true;
        }

        protected override void EncryptBlock()
        {
            Rc4Transform.XorWithKeyStream(workBlock, keyStream);
        }
    }
}
