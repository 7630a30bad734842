/*
 * Defines two cryptographic transforms over shared key-expansion and block routines:
 * BlockTransform always applies the forward block function, while ModeAwareTransform picks the
 * forward or inverse function from the cipher mode. Each constructor expands the key once into its
 * own schedule, which every later block call reuses.
 */
using System.Security.Cryptography;

namespace Aggregation
{
    internal sealed class BlockTransform : BlockTransformBase
    {
        uint[] keySchedule = new uint[16];
        byte[] workBuffer = new byte[16];
        int rounds = 16;
        internal BlockTransform(byte[] key, byte[] data, CipherMode mode, PaddingMode padding) : base(data, 8, 8, mode, padding)
        {
            // The round count is whatever ExpandKey returns, not the field's initial 16, and every
            // later block call passes it along.
            rounds = Sm4Core.ExpandKey(key, keySchedule, this.workBuffer);
            CanReuseTransform = true;
            CanTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            Sm4Core.EncryptBlock(Block, keySchedule, this.workBuffer, rounds);
        }
    }

    internal sealed class ModeAwareTransform : BufferedTransformBase
    {
        uint[] keySchedule = new uint[16];
        byte[] workBuffer = new byte[16];
        int rounds = 16;

        internal ModeAwareTransform(byte[] key, byte[] data, CipherMode mode, PaddingMode padding) : base(data, 8, 8, mode, padding)
        {
            rounds = Sm4Core.ExpandKey(key, keySchedule, this.workBuffer);
            CanReuseTransform = true;
            CanTransformMultipleBlocks = true;
        }

        protected override void ProcessBuffer()
        {
            // In CFB and OFB the block function only produces a keystream that is XORed with the
            // data, so decryption still runs the forward direction; other modes need the inverse.
            if (Mode == CipherMode.CFB || Mode == CipherMode.OFB)
            {
                Sm4Core.EncryptBlock(Block, keySchedule, this.workBuffer, rounds);
            }
            else
            {
                Sm4Core.DecryptBlock(Block, keySchedule, this.workBuffer, rounds);
            }
        }
    }
}
