
/*
 * Applies Twofish to the base class's 16-byte WorkBlock, using 40 subkey words and a 1024-word
 * table filled once from the key in the constructor.
 */
namespace App.Messaging
{
    internal sealed class TwofishDecryptor : BlockTransformBase
    {
        private uint[] subKeys = new uint[40];
        private uint[] sBoxes = new uint[1024];

        internal TwofishDecryptor(byte[] keyBytes, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 16, 16, mode, padding)
        {
            TwofishAlgorithm2.ExpandKey(keyBytes, subKeys, this.sBoxes);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlockCipher()
        {
            // Modes Errors and Totals run the encrypting direction, and any other mode decrypts.
            if (Mode == ReportKind.Errors || Mode == ReportKind.Totals)
            {
                TwofishAlgorithm2.EncryptBlock(WorkBlock, subKeys, this.sBoxes);
            }
            else
            {
                TwofishAlgorithm2.DecryptBlock(WorkBlock, subKeys, this.sBoxes);
            }
        }
    }
}
