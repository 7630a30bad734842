/*
 * Processes dmt one block at a time, using key state built once in the constructor and reused on
 * every TransformBlock call.
 */
namespace Aggregates
{
    internal sealed class BlockDecryptor : CipherModeTransformBase
    {
        byte[] keyBytes = new byte[16];
        int keyLength = 16;
        uint[] keySchedule = new uint[16];

        internal BlockDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int modeOption) : base(iv, 8, 8, mode, padding, modeOption)
        {
            // keyLength becomes the value CipherCore.b returns, and is passed with both arrays on
            // each block.
            keyLength = CipherCore.b(key, keySchedule, this.keyBytes);
            dmo = true;
            dmp = true;
        }

        protected override void TransformBlock()
        {
            // CFB and OFB use CipherCore.I, the same call BlockEncryptor.EncryptBlock makes; all
            // other modes use CipherCore.a.
            bool isBlockMode = dmv != System.Security.Cryptography.CipherMode.CFB && !(dmv == System.Security.Cryptography.CipherMode.OFB);
            if (!isBlockMode)
            {
                CipherCore.I(dmt, keySchedule, this.keyBytes, keyLength);
            }
            else
            {
                CipherCore.a(dmt, keySchedule, this.keyBytes, keyLength);
            }
        }
    }
}
