/*
 * Two transforms wrap CipherCore around the base classes' BlockBuffer: one always runs
 * EncryptBlock, the other chooses EncryptBlock or DecryptBlock by mode. Each constructor expands
 * the key into its own subKeys and keyBytes arrays, and stores the round count that ExpandKey
 * returns, before any block is transformed.
 */
using System.Security.Cryptography;
namespace Aggregates {
internal sealed class BlockCipherTransform2 : CipherTransformBase {
    private uint[] subKeys = new uint[16];
    private byte[] keyBytes = new byte[16];
    private int rounds=16;
    internal BlockCipherTransform2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8,8, mode, padding, feedbackSize) {
        // ExpandKey fills both arrays in place, and its return value replaces the default of 16
        // rounds.
        this.rounds = CipherCore.ExpandKey (key,subKeys,keyBytes);
        CanTransformMultiple    = true;
        CanReuse = true;
    }
    protected override void TransformBlock() {
        CipherCore.EncryptBlock (BlockBuffer, subKeys, keyBytes, this.rounds);
    }
}
internal sealed class FeedbackCipherTransform2 : CipherDecryptBase {
    private uint[] subKeys = new uint[16];
    private byte[] keyBytes = new byte[16];
    private int rounds =16;
    internal FeedbackCipherTransform2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8,8, mode, padding, feedbackSize) {
        rounds = CipherCore.ExpandKey (key,subKeys,keyBytes);
        CanTransformMultiple    = true;
        CanReuse = true;
    }
    protected override void TransformFeedbackBlock() {
        bool isBlockMode = Mode!=CipherMode.CFB && Mode!=CipherMode.OFB;
        // CFB and OFB build their keystream with the forward cipher, so decrypting in those modes
        // still calls EncryptBlock; all other modes call DecryptBlock.
        if (!isBlockMode) {
            CipherCore.EncryptBlock (BlockBuffer, subKeys, keyBytes, rounds);
        } else {
            CipherCore.DecryptBlock (BlockBuffer, subKeys, keyBytes, rounds);
        }
    }
}
} // end of namespace Aggregates
