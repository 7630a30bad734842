/*
 * Wraps an 8-byte block cipher from BlockCipherCore in two transforms. Each constructor expands
 * the key into its own schedule and round count, and the base class then calls the per-block hook
 * to process BlockBuffer. One transform always runs the encrypt direction; the other picks encrypt
 * or decrypt from the cipher mode.
 */
using System.Security.Cryptography;

namespace App.Caching
{
    internal sealed class DirectModeTransform : SymmetricTransformBase
    {
        internal DirectModeTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // ExpandKey's return value replaces the initial round count of 16.
            this.rounds = BlockCipherCore.ExpandKey(key, this.keySchedule, this.workBuffer);
            this.IsReusable = true;
            this.CanTransformMultipleBlocks = true;
        }

        protected override void ProcessBlockDirect()
        {
            BlockCipherCore.EncryptBlock(this.BlockBuffer, this.keySchedule, this.workBuffer, this.rounds);
        }

        private uint[] keySchedule = new uint[16];

        /// <summary>
        /// Scratch space shared by key expansion and every block call.
        /// </summary>
        private byte[] workBuffer = new byte[16];

        private int rounds = 16;
    }

    internal sealed class FeedbackModeTransform : FeedbackTransformBase
    {
        internal FeedbackModeTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            this.rounds = BlockCipherCore.ExpandKey(key, this.keySchedule, this.workBuffer);
            this.IsReusable = true;
            this.CanTransformMultipleBlocks = true;
        }

        protected override void ProcessBlockFeedback()
        {
            // CFB and OFB use the forward cipher for both encryption and decryption, so only the
            // other modes take the decrypt path.
            bool flag = this.Mode != CipherMode.CFB && this.Mode != CipherMode.OFB;
            if (!flag)
            {
                BlockCipherCore.EncryptBlock(this.BlockBuffer, this.keySchedule, this.workBuffer, this.rounds);
            }
            else
            {
                BlockCipherCore.DecryptBlock(this.BlockBuffer, this.keySchedule, this.workBuffer, this.rounds);
            }
        }

        private uint[] keySchedule = new uint[16];

        private byte[] workBuffer = new byte[16];

        private int rounds = 16;
    }
}
