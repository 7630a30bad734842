using System.Resources;

namespace App.Messaging {
    /// <summary>
    /// An implementation of the Blowfish encryption/decryption scheme.
    /// </summary>
    internal class BlowfishAlgorithm3 : CipherAlgorithmBase {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public BlowfishAlgorithm3() {
            // Keys may be 1 to 448 bits in 1-bit steps, while the block size is fixed at 64 bits
            // (8 bytes).
            legalKeySizes = new KeySizes[] { new KeySizes(1, 448, 1) };
            legalBlockSizes = new KeySizes[] { new KeySizes(64, 64, 0) };

            // With these defaults, GenerateKey produces 128 / 8 = 16 random bytes and GenerateIV
            // produces 64 / 8 = 8 bytes.
            blockSize = 64;
            feedbackSize = 64;
            keySize = 128;
            mode = CipherMode2.y;
            padding = CacheLevel.None;
        }

        /// <summary>
        /// Returns an instance of a decrypting cipher stream.
        /// </summary>
        /// <param name="key">The symmetric key to use with the cipher algorithm.</param>
        /// <param name="iv">The initialization vector to use with the cipher algorithm.</param>
        public override IStreamCodec CreateDecryptor(byte[] key, byte[] iv) {
            return new BlowfishCbcDecryptor(key, iv, mode, padding, feedbackSize);
        }

        /// <summary>
        /// Returns an instance of a encrypting cipher stream.
        /// </summary>
        /// <param name="key">The symmetric key to use with the cipher algorithm.</param>
        /// <param name="iv">The initialization vector to use with the cipher algorithm.</param>
        public override IStreamCodec CreateEncryptor(byte[] key, byte[] iv) {
            return new BlowfishCbcEncryptor(key, iv, mode, padding, feedbackSize);
        }

        /// <summary>
        /// Generates a random key and sets it.
        /// </summary>
        public override void GenerateKey() {
            // The integer division truncates, so a key size that is not a multiple of 8 rounds
            // down. For example, 130 bits gives 16 bytes.
            SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
        }

        /// <summary>
        /// Generates the initialization vector.
        /// </summary>
        public override void GenerateIV() {
            SetIV(CryptographyHelper.GenerateRandomBytes(blockSize / 8));
        }

        /// <summary>
        /// Sets the key used by the cipher algorithm.
        /// </summary>
        /// <param name="key">The key to use with the cipher algorithm.</param>
        public override void SetKey(byte[] key) {
            base.SetKey(key);
        }
    }

    /// <summary>
    /// A cipher implementation that encrypts, using the Blowfish encryption scheme.
    /// </summary>
    internal sealed class BlowfishCbcEncryptor : EncryptModeBase {
        /// <summary>
        /// The 18 subkeys and four 256-entry S-boxes are filled from the key in the constructor,
        /// and each instance owns its own tables.
        /// </summary>
        private uint[] pArray = new uint[18];
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];

        /// <summary>
        /// Initializes a new Blowfish encryption instance.
        /// </summary>
        /// <param name="key">
        /// The symmetric key used in the encryption algorithm.
        /// </param>
        /// <param name="iv">
        /// The initialization vector.
        /// </param>
        internal BlowfishCbcEncryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            BlowfishAlgorithm4.ExpandKey(key, this.pArray, sBox0, this.sBox1, sBox2, sBox3);
            // These flags are set only after the tables are filled, so the instance is fully keyed
            // before it reports itself reusable.
            reusable = true;
            multiBlock = true;
        }

        /// <summary>
        /// Encrypts the current work block.
        /// </summary>
        protected override void EncryptBlock() {
            BlowfishAlgorithm4.EncryptBlock(workBlock, this.pArray, sBox0, this.sBox1, sBox2, sBox3);
        }
    }

    /// <summary>
    /// A cipher implementation that decrypts, using the Blowfish encryption scheme.
    /// </summary>
    internal sealed class BlowfishCbcDecryptor : DecryptModeBase {
        private uint[] pArray = new uint[18];
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];

        /// <summary>
        /// Initializes a new instance, and expands the key.
        /// </summary>
        /// <param name="key">The symmetric key used in the decryption algorithm.</param>
        /// <param name="iv">The initialization vector.</param>
        internal BlowfishCbcDecryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            // Key expansion is the same call as in the encryptor, so both directions derive
            // identical tables from the same key.
            BlowfishAlgorithm4.ExpandKey(key, this.pArray, sBox0, this.sBox1, sBox2, this.sBox3);
            reusable = true;
            multiBlock = true;
        }

        /// <summary>
        /// Transforms the current work block according to the cipher mode.
        /// </summary>
        protected override void DecryptBlock() {
            // Modes r and w run the same EncryptBlock call that the encryptor uses, while every other mode
            // uses DecryptBlock.
            if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w) {
                BlowfishAlgorithm4.EncryptBlock(workBlock, this.pArray, sBox0, this.sBox1, sBox2, this.sBox3);
            }
            else {
                BlowfishAlgorithm4.DecryptBlock(workBlock, this.pArray, sBox0, this.sBox1, sBox2, this.sBox3);
            }
        }
    }
}
