using System.Security.Cryptography;
namespace Aggregates
{
    internal sealed class KeyedBlockEncryptor : BlockTransformBase
    {
        private uint[] keySchedule = new uint[16];
        private byte[] keyBuffer = new byte[16];
        private int roundCount = 16;
        internal KeyedBlockEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // The round count returned while building the schedule replaces the default 16, and
            // every block call must receive the same schedule, buffer and count.
            roundCount = BlockCipherCore.M(key, keySchedule, keyBuffer);
            bzr = true;
            bzs = true;
        }
        protected override void ProcessBlock()
        {
            // This always runs the forward operation, whatever the chaining mode.
            BlockCipherCore.Y(bzv, keySchedule, keyBuffer, roundCount);
        }
    }
}
