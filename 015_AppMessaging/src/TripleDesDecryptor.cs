
/*
 * Runs Triple DES on the base class's 8-byte WorkBlock in place, using key schedules built once in
 * the constructor from key bytes at offsets 0, 8 and 16. Modes Errors and Totals take the
 * encrypting pass, and every other mode decrypts.
 */
namespace App.Messaging
{
    internal sealed class TripleDesDecryptor : BlockTransformBase
    {
        private uint[] firstKey = new uint[32];
        private uint[] secondKey = new uint[32];
        private uint[] thirdKey = new uint[32];

        internal TripleDesDecryptor(byte[] keyBytes, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 8, 8, mode, padding)
        {
            DesAlgorithm.ExpandKey(keyBytes, 0, firstKey);
            DesAlgorithm.ExpandKey(keyBytes, 8, secondKey);
            if (keyBytes.Length == 24)
            {
                this.thirdKey = new uint[32];
                DesAlgorithm.ExpandKey(keyBytes, 16, this.thirdKey);
            }
            else
            {
                // With any key length other than 24 bytes, this gives two-key Triple DES: the
                // third pass reuses the first schedule and shares the same array.
                this.thirdKey = firstKey;
            }
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlockCipher()
        {
            if (Mode == ReportKind.Errors || Mode == ReportKind.Totals)
            {
                TripleDesCore.Encrypt3DesBlock(WorkBlock, firstKey, secondKey, this.thirdKey);
            }
            else
            {
                TripleDesCore.Decrypt3DesBlock(WorkBlock, firstKey, secondKey, this.thirdKey);
            }
        }
    }
}
