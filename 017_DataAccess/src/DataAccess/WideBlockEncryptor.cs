using System.Security.Cryptography;

namespace DataAccess {
    /// <summary>
    /// Encryptor for the 16-byte block cipher; 40 subkeys and a 1024-word table are filled once
    /// from the key.
    /// </summary>
    internal sealed class WideBlockEncryptor : BlockCipherTransform {
        protected override void EncryptBlock() {
            WideBlockCore.EncryptBlock(base.InputBuffer, this.subKeys, this.sBoxes);
        }

        /// <summary>
        /// Initializes a new encryptor.
        /// </summary>
        /// <param name="key">The key to use during encryption.</param>
        /// <param name="iv">The initialization vector (IV) to use during encryption.</param>
        /// <param name="cipherMode">The <see cref="T:System.Security.Cryptography.CipherMode"/> to use during encryption.</param>
        /// <param name="paddingMode">The <see cref="T:System.Security.Cryptography.PaddingMode"/> to use during encryption.</param>
        /// <param name="feedbackSize">The feedback size, in bits, to use during encryption.</param>
        internal WideBlockEncryptor(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode, int feedbackSize) : base(iv, 16, 16, cipherMode, paddingMode, feedbackSize) {
            // The schedule fills the arrays created by the field initializers, which run before
            // this constructor body.
            WideBlockCore.BuildKeySchedule(key, this.subKeys, this.sBoxes);
            base.ReuseEnabled = true;
            base.MultiBlockEnabled = true;
        }

        private uint[] subKeys = new uint[40];
        private uint[] sBoxes = new uint[1024];

        internal sealed class KeyHolder {
            internal MelmeTro.core.DaemonType DaemonKind;

            internal KeyHolder() {
            }
        }

    }
}
