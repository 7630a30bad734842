/*
 * Codec that Rc4Algorithm.CreateDecryptor builds. It XORs each work block with its own keystream
 * just as Rc4Decryptor does, since applying the same keystream again restores the input.
 */
namespace App.Messaging
{
    internal sealed class Rc4Encryptor : DecryptModeBase
    {
        private Rc4KeyStream keyStream = new Rc4KeyStream();

        internal Rc4Encryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding)
            : base(iv, 8, 8, mode, padding, 8)
        {
            keyStream.Initialize(key);
            bypassMode = true;
            reusable = true;
            multiBlock = true;
        }

        protected override void DecryptBlock()
        {
            Rc4Transform.XorWithKeyStreamInPlace(workBlock, keyStream);
        }
    }
}
