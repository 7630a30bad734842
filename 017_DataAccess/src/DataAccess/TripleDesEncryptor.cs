/*
 * Encrypts 8-byte blocks with three key schedules. They are built the same way as in
 * TripleDesDecryptor: a 24-byte key gives three independent schedules, and any other length reuses
 * the first as the third. Every mode calls the forward routine.
 */
using System.Security.Cryptography;

namespace DataAccess {
    internal sealed class TripleDesEncryptor : BlockCipherTransform {
        private uint[] firstKeys = new uint[32];

        private uint[] secondKeys = new uint[32];

        private uint[] thirdKeys = new uint[32];

        internal TripleDesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            ByteWordConverter.BuildKeySchedule(key, 0, this.firstKeys);
            ByteWordConverter.BuildKeySchedule(key, 8, this.secondKeys);
            if (key.Length == 24) {
                this.thirdKeys = new uint[32];
                ByteWordConverter.BuildKeySchedule(key, 16, this.thirdKeys);
            } else {
                // Sharing the first schedule gives the two-key form, with the first 8 key bytes
                // used in both outer steps.
                this.thirdKeys = this.firstKeys;
            }
            base.ReuseEnabled = true;
            base.MultiBlockEnabled = true;
        }

        protected override void EncryptBlock() {
            DesBlockCore.EncryptDesBlock(base.InputBuffer, this.firstKeys, this.secondKeys, this.thirdKeys);
        }

    }
}
