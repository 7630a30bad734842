using System.Security.Cryptography;
namespace Aggregates
{
    internal sealed class FeedbackAwareTransform : FeedbackTransformBase
    {
        private uint[] keySchedule = new uint[16];
        private byte[] keyBuffer = new byte[16];
        private int roundCount = 16;
        internal FeedbackAwareTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // The round count comes from building the schedule and overrides the initial 16.
            this.roundCount = BlockCipherCore.M(key, keySchedule, keyBuffer);
            bzr = true;
            bzs = true;
        }
        protected override void ProcessBlockByMode()
        {
            // CFB and OFB only run the forward operation on the feedback register and combine its
            // output with the data, so they stay forward even when decrypting; every other mode
            // uses the inverse.
            bool useInverse = bzx != System.Security.Cryptography.CipherMode.CFB && !(bzx == System.Security.Cryptography.CipherMode.OFB);
            if (!useInverse)
            {
                BlockCipherCore.Y(bzv, keySchedule, keyBuffer, this.roundCount);
            }
            else
            {
                BlockCipherCore.x(bzv, keySchedule, keyBuffer, this.roundCount);
            }
        }
    }
}
