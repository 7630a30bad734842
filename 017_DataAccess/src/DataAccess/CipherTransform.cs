/*
 * Builds a 16-byte block transform whose ProcessBlock runs either AesCore.DecryptBlock or
 * AesCore.EncryptBlock on InputBuffer in place; the base class's mode loops drive it one block at
 * a time.
 */
namespace DataAccess {
    using System.Security.Cryptography;

    internal sealed class CipherTransform : ModeTransformBase {
        internal CipherTransform(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding, int feedbackSize)
            : base(rgbIV, 16, 16, mode, padding, feedbackSize) {
            RoundKeys = new uint[64];
            Rounds = 10;

            // CFB and OFB keep the first output array of ExpandKey and all other modes keep the
            // second, matching the EncryptBlock/DecryptBlock choice in ProcessBlock. ExpandKey's
            // return value replaces the default of 10 rounds.
            if (Mode != CipherMode.CFB && Mode != CipherMode.OFB) {
                Rounds = AesCore.ExpandKey(rgbKey, new uint[64], RoundKeys);
            } else {
                Rounds = AesCore.ExpandKey(rgbKey, RoundKeys, new uint[64]);
            }

            ReuseEnabled = true;
            MultiBlockEnabled = true;
        }

        protected override void ProcessBlock() {
            if (Mode != CipherMode.CFB && Mode != CipherMode.OFB) {
                AesCore.DecryptBlock(InputBuffer, RoundKeys, Rounds);
            } else {
                AesCore.EncryptBlock(InputBuffer, RoundKeys, Rounds);
            }
        }

        static CipherTransform() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
