/*
 * Runs AES in counter mode with a 16-byte block. The constructor builds an encryptor from the key,
 * set up with CipherMode2.ECB and a zero IV, and each keystream block is the encryption of a
 * counter. ProcessBlock and Process XOR that keystream into the caller's array in place, so the
 * same calls both encrypt and decrypt. The counter carries over between calls, so data has to pass
 * through one instance in stream order.
 */
using System;

namespace App.Messaging {
    internal sealed class AesCtrCipher {
        internal SymmetricAlgorithm algorithm;
        internal IStreamCodec encryptor;
        /// <summary>
        /// Little-endian block counter that starts at 1 in byte 0; every keystream block uses the
        /// next value, so one instance yields one continuous keystream.
        /// </summary>
        internal byte[] counter = new byte[16];
        internal int blockSize = 16;
        public AesCtrCipher(byte[] key) {
            algorithm = CryptographyHelper.CreateSymmetricAlgorithm("aes");
            CryptographyHelper.SetInitialVector(algorithm, CipherMode2.ECB);
            encryptor = algorithm.CreateEncryptor(key, new byte[blockSize]);
            for (int index = 1; index < counter.Length; index++) {
                counter[index] = 0;
            }
            counter[0] = 1;
        }

        public int GetBlockSize() {
            return blockSize;
        }
        /// <summary>
        /// Adds one with carry from byte 0 upward: 0xFF in byte 0 becomes 0 and byte 1 is
        /// incremented, and a counter of all 0xFF wraps to all zeros.
        /// </summary>
        private void IncrementCounter() {
            for (int index = 0; index < counter.Length; index++) {
                counter[index] = (byte)(counter[index] + 1 & 255);
                if (counter[index] != 0) {
                    return;
                }
            }
        }

        public byte[] NextKeystreamBlock() {
            byte[] block = new byte[counter.Length];
            encryptor.Transform(counter, 0, 16, block, 0);
            IncrementCounter();
            return block;
        }

        public void ProcessBlock(byte[] data) {
            // Only an exact 16-byte block is accepted here.
            if (data.Length != counter.Length) {
                throw new System.IO.IOException("Wrong data size for AES encryption.");
            }
            try {
                byte[] keystream = NextKeystreamBlock();
                for (int index = 0; index < data.Length; index++) {
                    data[index] ^= keystream[index];
                }
            } catch (System.Exception) {
                throw new System.IO.IOException("Unable to get keystream block.");
            }
        }

        public void Process(byte[] data) {
            Process(data, 0, data.Length);
        }

        public void Process(byte[] data,int offset,int count) {
            // The length must be whole blocks: 32 bytes use two counter values, while 20 bytes
            // throw before any byte or the counter changes.
            if (count % blockSize != 0) {
                throw new System.IO.IOException("EncryptData: Block size mismatch.");
            }
            try {
                while (count > 0) {
                    byte[] keystream = NextKeystreamBlock();
                    for (int index = 0; index < keystream.Length; index++) {
                        data[offset + index] ^= keystream[index];
                    }
                    offset += blockSize;
                    count -= blockSize;
                }
            } catch (System.Exception) {
                throw new System.IO.IOException("EncryptData: Unable to encrypt data.");
            }
        }
    }
}
