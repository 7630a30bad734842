
/*
 * Produces Triple DES keystream for the stream base class by encrypting its 8-byte WorkBlock in
 * place, whatever the mode. Key setup matches the decryptor and takes the keys from byte offsets
 * 0, 8 and 16.
 */
namespace App.Messaging
{
    internal sealed class TripleDesEncryptor : StreamTransformBase
    {
        private uint[] firstKey = new uint[32];
        private uint[] secondKey = new uint[32];
        private uint[] thirdKey = new uint[32];

        internal TripleDesEncryptor(byte[] keyBytes, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 8, 8, mode, padding)
        {
            DesAlgorithm.ExpandKey(keyBytes, 0, firstKey);
            DesAlgorithm.ExpandKey(keyBytes, 8, this.secondKey);
            if (keyBytes.Length == 24)
            {
                thirdKey = new uint[32];
                DesAlgorithm.ExpandKey(keyBytes, 16, thirdKey);
            }
            else
            {
                // With a key length other than 24 bytes, the first schedule also serves as the
                // third.
                thirdKey = firstKey;
            }
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessKeystream()
        {
            TripleDesCore.Encrypt3DesBlock(WorkBlock, firstKey, this.secondKey, thirdKey);
        }
    }
}
