/*
 * Decrypts DES data 8 bytes at a time: the key is expanded into subkeys once, and the base
 * transform, given the IV, mode and padding, calls ProcessBlock on its chain block.
 */
using System.Security.Cryptography;
namespace DataAccess
{
    internal sealed class DesDecryptor : BlockModeTransform
    {
        private int[] subkeys;
        internal DesDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding): base(iv, 8, 8, mode, padding)
        {
            subkeys = DesKeyScheduler.ExpandKey(key);
            IsReusable = true;
            AllowsMultipleBlocks = true;
        }
        protected override void ProcessBlock()
        {
            // CFB and OFB only ever run the cipher forward to make keystream, so they use the
            // encryption routine here.
            if (Mode == System.Security.Cryptography.CipherMode.CFB || Mode == System.Security.Cryptography.CipherMode.OFB)
            {
                DesKeyScheduler.EncryptBlock(ChainBlock, subkeys);
            }
            else
            {
                DesKeyScheduler.DecryptBlock(ChainBlock, subkeys);
            }
        }
        static DesDecryptor()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
