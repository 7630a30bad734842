/*
 * Provides an RC4-style stream cipher behind the same algorithm and transform interfaces as the
 * block ciphers. Each transform owns its own Rc4Generator, keyed once in the constructor. Every
 * processed block is XORed with the next bytes of that generator's keystream, so encryption and
 * decryption are the same operation. Both sides must start from a freshly keyed generator and
 * process the data in the same order.
 */
namespace App.Messaging {
    using System;

    internal class Rc4Algorithm2 : SymmetricCipherBase {

        public Rc4Algorithm2() {
            legalKeySizes = new KeySizeRange[] {
                new KeySizeRange(8, 2048, 8)
            };
            legalBlockSizes = new KeySizeRange[] {
                new KeySizeRange(8, 2048, 8)
            };
            blockSize = 64;
            feedbackSize = 64;
            keySize = 128;
            cipherMode = ReportKind.Summary;
            paddingMode = ResultState.Pending;
        }

        public override void GenerateKey() {
            // The default keySize of 128 gives a 16-byte key; the 8-byte IV goes to the transform
            // base, but the generator is keyed from the key alone.
            SetKey(CryptoHelper.GenerateRandomBytes(keySize/8));
        }

        public override void GenerateIV() {
            SetIV(CryptoHelper.GenerateRandomBytes(feedbackSize/8));
        }

        public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv) {
            return new Rc4Decryptor2(key, iv, cipherMode, paddingMode);
        }

        public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv) {
            return new Rc4Encryptor2(key, iv, cipherMode, paddingMode);
        }
    }

    internal sealed class Rc4Encryptor2 : StreamTransformBase {
        private Rc4Generator generator = new Rc4Generator(); // source of keystream bytes

        internal Rc4Encryptor2(byte[] key, byte[] iv, ReportKind mode, ResultState padding)
            : base(iv, 8, 8, mode, padding) {
            generator.KeySchedule(key);
            SingleBlockMode = true;
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessKeystream() {
            StreamXorHelper.XorKeystream(WorkBlock, generator);
        }
    }

    internal sealed class Rc4Decryptor2 : BlockTransformBase {
        private Rc4Generator generator = new Rc4Generator();

        internal Rc4Decryptor2(byte[] key, byte[] iv, ReportKind mode, ResultState padding)
            : base(iv, 8, 8, mode, padding) {
            generator.KeySchedule(key);
            SingleBlockMode = true;
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlockCipher() {
            StreamXorHelper.XorKeystreamInPlace(WorkBlock, generator);
        }
    }

    internal sealed class StreamXorHelper : Rc4Algorithm2 {
        internal static void XorKeystream(byte[] data, Rc4Generator generator) {
            // A fresh keystream buffer the length of the data is drawn on each call, so the
            // generator advances by exactly data.Length bytes.
            byte[] keystream = new byte[data.Length];
            generator.GetBytes(keystream);
            for (int index = 0; index < data.Length; index++) {
                data[index] ^= keystream[index];
            }
        }

        internal static void XorKeystreamInPlace(byte[] data, Rc4Generator generator) {
            // XOR is its own inverse, so the in-place variant simply reuses XorKeystream.
            XorKeystream(data, generator);
        }
    }

    internal sealed class Rc4Generator : System.Security.Cryptography.RandomNumberGenerator {
        /// <summary>
        /// Once keyed, state is a permutation of 0 to 255; indices carries the running positions i
        /// and j between Generate calls.
        /// </summary>
        private int[] state = new int[System.Byte.MaxValue+1];
        private int[] indices = new int[2];

        public Rc4Generator() {
            indices[0] = indices[1] = 0;
        }

        /// <summary>Initialise the key stream from the seed.</summary>
        public void KeySchedule(byte[] seed) {
            indices[0] = indices[1] = 0;
            // A null or empty seed only resets the indices and leaves state as it was, which in a
            // new generator is all zeros.
            if (seed == null || seed.Length == 0) {
                return;
            }

            int i, j;

            // Start State
            for (int k = 0; k <= System.Byte.MaxValue; ++k) {
                state[k] = k;
            }
            i = 0;
            j = 0;
            // Key scheduling: i accumulates state[k] plus the seed byte at k % seed.Length, and j
            // only serves as the temporary for swapping state[k] and state[i]. A 16-byte seed is
            // cycled 16 times over the 256 steps.
            for (int k = 0; k <= System.Byte.MaxValue; k++) {
                i = (i + state[k] + seed[k%seed.Length])%256;
                j = state[k];
                state[k] = state[i];
                state[i] = j;
            }
        }

        public int[] GetSBox() {
            // Returns the live array, so callers see, and can change, the generator's state.
            return state;
        }

        public override void GetBytes(byte[] data) {
            Generate(data);
        }

        public void Generate(byte[] data) {
            if (data == null || data.Length == 0) {
                return;
            }

            // i and j resume from the previous call, so two 4-byte calls yield the same 8 bytes as
            // one 8-byte call.
            int i = indices[0];
            int j = indices[1];
            int k = 0;
            for (int l = 0; l < data.Length; l++) {
                i = (i + 1) & 255;
                j = (j + state[i]) & 255;
                k = state[i];
                state[i] = state[j];
                state[j] = k;
                // Each step advances i, adds state[i] into j, swaps the two entries and outputs
                // the entry at their sum mod 256. For example, right after keying, the first byte
                // uses i = 1 and j = state[1].
                data[l] = (byte) (state[(state[i] + state[j])&255]&255);
            }
            indices[0] = i;
            indices[1] = j;
        }
    }
}
