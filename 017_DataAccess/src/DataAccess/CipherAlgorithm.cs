/*
 * Configures a symmetric cipher with 128-bit blocks, keys of 128 to 256 bits in 8-bit steps, and
 * CBC mode with no padding by default. Encryptor and decryptor creation passes the current mode,
 * padding and feedback size to WideBlockEncryptor or WideBlockDecryptor. Key and IV generation
 * fill random bytes sized from the current key and block sizes.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
    internal class CipherAlgorithm : SymmetricCipherBase {
        public CipherAlgorithm() {
            this.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 8) };
            this.LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            this.KeySizeValue = 256;
            this.ModeValue = CipherMode.CBC;
            this.PaddingValue = PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            IDisposable disposable = new WideBlockDecryptor(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
            return (ICryptoTransform)disposable;
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            return new WideBlockEncryptor(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
        }

        public override void GenerateKey() {
            // The size is in bits, so the default 256-bit key gives 32 random bytes.
            this.SetKeyBytes(CryptoHelpers.CreateRandomBytes(this.KeySizeValue / 8));
        }

        public override void GenerateIV() {
            // A 128-bit block gives a 16-byte IV.
            this.SetIVBytes(CryptoHelpers.CreateRandomBytes(this.BlockSizeValue / 8));
        }

        public override void SetKeyBytes(byte[] key) {
            base.SetKeyBytes(key);
        }

        /// <summary>
        /// Returns false unless first XOR second equals 36. Otherwise it tests value for null or
        /// empty.
        /// </summary>
        internal static bool IsKeyEmpty<T0>(T0 value, int first, int second) where T0 : class {
            if (((first ^ second) - 36) != 0) {
                return false;
            }
            // The value must be a string or null, because any other reference type fails this
            // cast.
            return string.IsNullOrEmpty((string)(object)value);
        }

        internal static void BindSocket<T0, T1>(T1 socket, T0 endPoint, char first, char second) where T0 : System.Net.EndPoint where T1 : System.Net.Sockets.Socket {
            // The socket is bound only when the two characters XOR to 43. Otherwise the call does
            // nothing.
            if (((second ^ first) - 43) == 0) {
                socket.Bind(endPoint);
            }
        }
    }
}
