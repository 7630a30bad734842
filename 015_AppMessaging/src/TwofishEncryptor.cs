
/*
 * Generates Twofish keystream for the stream base class. Each call encrypts the 16-byte WorkBlock
 * with the subkeys and table expanded once from the key, and it never decrypts, whatever the mode.
 */
namespace App.Messaging
{
    internal sealed class TwofishEncryptor : StreamTransformBase
    {
        private uint[] subKeys = new uint[40];
        private uint[] sBoxes = new uint[1024];

        internal TwofishEncryptor(byte[] keyBytes, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 16, 16, mode, padding)
        {
            TwofishAlgorithm2.ExpandKey(keyBytes, subKeys, sBoxes);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessKeystream()
        {
            TwofishAlgorithm2.EncryptBlock(WorkBlock, subKeys, sBoxes);
        }
    }
}
