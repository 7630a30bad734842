/*
 * Two transforms share one keystream routine: the encryptor builds on BlockTransformBase and the
 * decryptor on BufferedTransformBase. Each constructor seeds a 16-word state from the key, IV and
 * counter through KeystreamCore.Initialize. Each TransformBlock call hands the base's current
 * block, that state, scratch words, a keystream buffer and an offset to KeystreamCore.Process,
 * then advances the offset so the next call carries on from it.
 */
namespace Aggregation {
    using System.Drawing.Printing;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using Microsoft.ReportingServices.Interfaces;
    
    
    internal sealed class KeystreamEncryptor : BlockTransformBase {
        /// <summary>
        /// Seeded once in the constructor and kept between Process calls.
        /// </summary>
        private uint[] state = new uint[16];

        private uint[] workingState = new uint[16];

        private byte[] keystream = new byte[64];

        /// <summary>
        /// Offset within the 64-byte keystream, always 0 to 63 after each call.
        /// </summary>
        private int position = 0;

        internal KeystreamEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, long counter) : 
                base(iv, 0x40, 0x40, mode, padding) {
            KeystreamCore.Initialize(this.state, key, iv, counter);
            base.IsStreaming = true;
            base.CanTransformMultipleBlocks = true;
            base.CanReuseTransform = true;
        }

        protected override void TransformBlock() {
            KeystreamCore.Process(base.CurrentBlock, this.state, this.workingState, this.keystream, this.position);
            this.position += base.CurrentBlock.Length;
            // The offset wraps at 64: starting from 0, a 100-byte block leaves it at 36.
            this.position %= 0x40;
        }
    }
    
    internal sealed class KeystreamDecryptor : BufferedTransformBase {
        private uint[] state = new uint[16];

        private uint[] workingState = new uint[16];

        private byte[] keystream = new byte[64];

        private int position = 0;

        internal KeystreamDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, long counter) : 
                base(iv, 0x40, 0x40, mode, padding) {
            KeystreamCore.Initialize(this.state, key, iv, counter);
            base.IsStreaming = true;
            base.CanTransformMultipleBlocks = true;
            base.CanReuseTransform = true;
        }

        protected override void TransformBlock() {
            KeystreamCore.Process(base.CurrentBlock, this.state, this.workingState, this.keystream, this.position);
            this.position += base.CurrentBlock.Length;
            this.position %= 0x40;
        }
    }
}
