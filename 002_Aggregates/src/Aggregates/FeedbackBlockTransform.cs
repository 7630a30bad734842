/*
 * Sets up a 16-byte block transform whose key setup and per-block routine depend on whether the
 * mode is CFB or OFB. For those two modes, roundKeys is the second argument to CipherCore2.G and
 * blocks go through CipherCore2.w. For any other mode, roundKeys is the third argument and blocks
 * go through CipherCore2.b.
 */
using System.Security.Cryptography;
namespace Aggregates {
    internal sealed class FeedbackBlockTransform : FeedbackTransformBase {
        private uint[] roundKeys = new uint[64];
        private int rounds = 10;
        internal FeedbackBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {

            // TransformBlocksByMode repeats this same CFB/OFB test, so the keys stored here always
            // match the routine picked there.
            bool isBlockMode = this.bzx != CipherMode.CFB && this.bzx != CipherMode.OFB;
            if (!isBlockMode) {
                this.rounds = CipherCore2.G(key, this.roundKeys, new uint[64]);
            } else {
                this.rounds = CipherCore2.G(key, new uint[64], this.roundKeys);
            }
            this.bzr = true;
            this.bzs = true;
        }
        protected override void TransformBlocksByMode() {
            bool isBlockMode = this.bzx != CipherMode.CFB && this.bzx != CipherMode.OFB;
            if (!isBlockMode) {
                CipherCore2.w(this.bzv, this.roundKeys, this.rounds);
                return;
            }
            CipherCore2.b(this.bzv, this.roundKeys, this.rounds);
        }
    }
}
