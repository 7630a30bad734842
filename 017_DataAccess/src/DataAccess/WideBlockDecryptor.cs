/*
 * Decrypts 16-byte blocks with a 40-word subkey array and a 1024-word table. Both are filled from
 * the key once in the constructor and reused for every block. In CFB and OFB, the decryptor calls
 * the encrypt routine instead.
 */
using System.Security.Cryptography;
using MelmeTro.core;
using static DataAccess.ScriptInvoker;

namespace DataAccess {
    internal sealed class WideBlockDecryptor : ModeTransformBase {
        private uint[] subKeys;

        private WordBuffer sBoxes;

        internal WideBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 16, 16, mode, padding, feedbackSize) {
            this.sBoxes = new WordBuffer();
            this.subKeys = new uint[40];
            this.sBoxes.words = new uint[1024];
            WideBlockCore.BuildKeySchedule(key, this.subKeys, this.sBoxes.words);
            base.ReuseEnabled = true;
            base.MultiBlockEnabled = true;
        }

        protected override void ProcessBlock() {
            // Feedback modes decrypt by XORing with forward cipher output, so they call
            // EncryptBlock.
            if (base.Mode == CipherMode.CFB == false && base.Mode == CipherMode.OFB == false) {
                WideBlockCore.DecryptBlock(base.InputBuffer, this.subKeys, this.sBoxes.words);
            } else {
                WideBlockCore.EncryptBlock(base.InputBuffer, this.subKeys, this.sBoxes.words);
            }
        }

    }
}
