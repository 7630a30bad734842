/*
 * Encrypts 8-byte blocks with Blowfish. The key schedule is built once, in the constructor, and
 * every work block passes through the forward block function.
 */
namespace App.Messaging
{
    internal sealed class BlowfishEncryptor : StreamTransformBase
    {
        internal BlowfishEncryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 8, 8, mode, padding)
        {
            BlowfishAlgorithm2.ExpandKey(key, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        // Overrides
        protected override void ProcessKeystream()
        {
            // Every mode uses the forward function; unlike the decryptor, nothing depends on Mode.
            BlowfishAlgorithm2.EncryptBlock(this.WorkBlock, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
        }

        // Fields
        private uint[] pArray = new uint[18];

        private uint[] sBox1 = new uint[256];

        private uint[] sBox2 = new uint[256];

        private uint[] sBox3 = new uint[256];

        private uint[] sBox4 = new uint[256];
    }
}
