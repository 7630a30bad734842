/*
 * Processes dmt one block at a time through CipherCore.I, with key state prepared once in the
 * constructor.
 */
namespace Aggregates
{
    internal sealed class BlockEncryptor : CipherTransformBase
    {
        private uint[] keySchedule = new uint[16];
        private byte[] keyBytes = new byte[16];
        private int keyLength = 16;

        internal BlockEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int modeOption) : base(iv, 8, 8, mode, padding, modeOption)
        {
            // The returned value replaces the default keyLength of 16 and is passed to
            // CipherCore.I for every block.
            this.keyLength = CipherCore.b(key, keySchedule, keyBytes);
            dmo = true;
            dmp = true;
        }

        protected override void EncryptBlock()
        {
            CipherCore.I(dmt, keySchedule, keyBytes, this.keyLength);
        }
    }
}
