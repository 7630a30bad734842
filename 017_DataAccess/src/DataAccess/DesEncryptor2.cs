/*
 * Encrypts DES data 8 bytes at a time, expanding the key into subkeys once for every block the
 * base transform passes to ProcessBlock.
 */
using System.Security.Cryptography;
namespace DataAccess
{
    internal sealed class DesEncryptor2 : CipherModeTransform
    {
        private int[] subkeys;
        internal DesEncryptor2(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding): base(iv, 8, 8, mode, padding)
        {
            subkeys = DesKeyScheduler.ExpandKey(key);
            IsReusable = true;
            AllowsMultipleBlocks = true;
        }
        protected override void ProcessBlock()
        {
            // Every mode, including CFB and OFB, runs the forward cipher.
            DesKeyScheduler.EncryptBlock(ChainBlock, subkeys);
        }
        static DesEncryptor2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
