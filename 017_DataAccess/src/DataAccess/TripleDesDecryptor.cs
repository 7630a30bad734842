/*
 * Decrypts 8-byte blocks with three key schedules built once in the constructor. They come from
 * key offsets 0, 8 and 16. A key of any length other than 24 bytes reuses the first schedule as
 * the third.
 */
using System.Security.Cryptography;
using MelmeTro.Formatters;

namespace DataAccess {
    internal sealed class TripleDesDecryptor : ModeTransformBase {
        private uint[] firstKeys;

        private uint[] secondKeys;

        private tofilename.KeyHolder thirdKeys;

        internal TripleDesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            this.firstKeys = new uint[32];
            this.secondKeys = new uint[32];
            this.thirdKeys.Keys = new uint[32];
            ByteWordConverter.BuildKeySchedule(key, 0, this.firstKeys);
            ByteWordConverter.BuildKeySchedule(key, 8, this.secondKeys);
            // Only a 24-byte key has a third independent 8-byte part.
            if (key.Length == 24) {
                this.thirdKeys.Keys = new uint[32];
                ByteWordConverter.BuildKeySchedule(key, 16, this.thirdKeys.Keys);
            } else {
                // The third schedule becomes the same array object as the first, not a copy.
                this.thirdKeys.Keys = this.firstKeys;
            }
            base.ReuseEnabled = true;
            base.MultiBlockEnabled = true;
        }

        protected override void ProcessBlock() {
            // CFB and OFB run the cipher forward to make a keystream even when decrypting, so only
            // the other modes call the decrypt routine.
            if (base.Mode == CipherMode.CFB == false && base.Mode == CipherMode.OFB == false) {
                DesBlockCore.DecryptDesBlock(base.InputBuffer, this.firstKeys, this.secondKeys, this.thirdKeys.Keys);
            } else {
                DesBlockCore.EncryptDesBlock(base.InputBuffer, this.firstKeys, this.secondKeys, this.thirdKeys.Keys);
            }
        }

    }
}
