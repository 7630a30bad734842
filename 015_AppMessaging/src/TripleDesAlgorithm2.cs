/*
 * Triple DES built from three expanded DES key schedules. The algorithm class sets the sizes and,
 * in SetKey, passes each 8-byte part of the stored key to DesBase.CheckWeakKey. The encryptor and
 * decryptor expand the key once when constructed, then transform each 8-byte work block in place
 * through TripleDesCore2's static routines. Those routines encrypt, decrypt and encrypt with
 * schedules 1, 2 and 3, and decryption runs the steps in reverse. A 16-byte key reuses the first
 * schedule as the third.
 */
namespace App.Messaging {
	internal class TripleDesAlgorithm2: DesBase {

		public TripleDesAlgorithm2() {
			this.legalKeySizes = new KeySizes[1] {
				 new KeySizes(128, 192, 64)   // 128, 192 (64 step) aka 16, 24
			};
			// Defaults are a 128-bit two-part key and a 64-bit block, with feedback equal to the
			// block.
			this.keySize = 128;
			this.blockSize = 64;
			this.feedbackSize = 64;
		}
        
		public override IStreamCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
			return new TripleDesDecryptor2(rgbKey, rgbIV, this.mode, this.padding, this.feedbackSize);
		}

		public override IStreamCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
			return new TripleDesEncryptor2(rgbKey, rgbIV, this.mode, this.padding, this.feedbackSize);
		}

        /// <summary>
        /// base.SetKey checks the length and copies the array first, so only 16- or 24-byte keys
        /// reach these checks, and the checks read the stored copy.
        /// </summary>
        public override void SetKey(byte[] value) {
            base.SetKey(value);
			if (value.Length == 24) {
                DesBase.CheckWeakKey(this.key, 0);
                DesBase.CheckWeakKey(this.key, 8);
                DesBase.CheckWeakKey(this.key, 16);
            } else if (value.Length == 16) {
                DesBase.CheckWeakKey(this.key, 0);
                DesBase.CheckWeakKey(this.key, 8);
            }
        }
    }

    // A class that can control the directionality of TripleDES while
    // giving encryptors a known directionality
    internal sealed class TripleDesEncryptor2 : EncryptModeBase {
        uint[] keys1 = new uint[32];
        uint[] keys2 = new uint[32];
        uint[] keys3 = new uint[32];

        internal TripleDesEncryptor2(byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int feedbackSize):
            base(iv, 8, 8, cipherMode2, paddingMode, feedbackSize) {
            DesAlgorithm.ExpandKey(key, 0, keys1);
            DesAlgorithm.ExpandKey(key, 8, keys2);

            // A 16-byte key has no third part, so keys3 aliases keys1 and the sequence becomes K1,
            // K2, K1.
            if (key.Length == 24) {
                keys3 = new uint[32];
                DesAlgorithm.ExpandKey(key, 16, keys3);
            } else {
                keys3 = keys1;
            }

            reusable = true;
            multiBlock = true;
        }

        protected override void EncryptBlock() {
            TripleDesCore2.EncryptBlock(workBlock, this.keys1, keys2, keys3);
        }
    }

    // a class that can control the directionality of TripleDES while
    // giving decryptors a known directionality
    internal sealed class TripleDesDecryptor2 : DecryptModeBase
    {
        uint[] keys1 = new uint[32];
        uint[] keys2 = new uint[32];
        uint[] keys3 = new uint[32];
			
        internal TripleDesDecryptor2 (byte[] key, byte[] iv, CipherMode2 cipherMode2, CacheLevel paddingMode, int feedbackSize):
            base(iv, 8, 8, cipherMode2, paddingMode, feedbackSize)
        {
            DesAlgorithm.ExpandKey(key, 0, keys1);
            DesAlgorithm.ExpandKey(key, 8, keys2);

			if (key.Length == 24) {
                keys3 = new uint[32];
                DesAlgorithm.ExpandKey(key, 16, keys3);
            } else {
                keys3 = keys1;
            }

            reusable = true;
            multiBlock = true;
		}
		
        protected override void DecryptBlock() {

            // For CipherMode2.r and CipherMode2.w the decryptor applies the forward transform, not
            // the inverse. The Twofish decryptor treats these two modes the same way, so any
            // change to mode handling should be made in both.
            if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w) {
                TripleDesCore2.EncryptBlock(workBlock, keys1, keys2, keys3);
                return;
            }

            TripleDesCore2.DecryptBlock(workBlock, keys1, keys2, keys3);
        }
    }

    // heart of TripleDES engine
    internal sealed class TripleDesCore2 : TripleDesAlgorithm2
    {
        /// <summary>
        /// Reads and overwrites only the first 8 bytes of block; each schedule is a 32-word array
        /// filled by DesAlgorithm.ExpandKey.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] keys1, uint[] keys2, uint[] keys3)
        {
            uint[] temp = new uint[2];
            int index0, index1;
            index0 = index1 = 0;
            // Packs the bytes little-endian: bytes 11 22 33 44 give temp[0] = 0x44332211, and
            // bytes 4 to 7 fill temp[1].
            for (; index0 < 2; index0++)
            {
                temp[index0] = (uint)((((block[index1++] & 0xff) | (((block[index1++] & 0xff) << 8)) 
                                        | (((block[index1++] & 0xff) << 16)))) 
                                       | ((uint)block[index1++] << 24));
            }

            DesAlgorithm.EncryptWords(temp, keys1);
            DesAlgorithm.DecryptWords(temp, keys2);
            DesAlgorithm.EncryptWords(temp, keys3);

            // Unpacks in the same little-endian order, so the byte layout is restored exactly.
            index0 = index1 = 0;
            for (; index0 < 2; index0++)
            {
                block[index1++] = (byte)temp[index0];
                block[index1++] = (byte)(temp[index0] >> 8);
                block[index1++] = (byte)(temp[index0] >> 16);
                block[index1++] = (byte)(temp[index0] >> 24);
            }
        }

        internal static void DecryptBlock(byte[] block, uint[] keys1, uint[] keys2, uint[] keys3)
        {
            uint[] temp = new uint[2];
            int index0, index1;
            index0 = index1 = 0;
            for (; index0 < 2; index0++)
            {
                temp[index0] = (uint)((((block[index1++] & 0xff) | (((block[index1++] & 0xff) << 8)) 
                    | (((block[index1++] & 0xff) << 16)))) 
                    | ((uint)block[index1++] << 24));
            }

            // Runs EncryptBlock's steps backwards, each in the opposite direction, starting with
            // the third schedule.
            DesAlgorithm.DecryptWords(temp, keys3);
            DesAlgorithm.EncryptWords(temp, keys2);
            DesAlgorithm.DecryptWords(temp, keys1);

            index0 = index1 = 0;
            for (; index0 < 2; index0++)
            {
                block[index1++] = (byte)temp[index0];
                block[index1++] = (byte)(temp[index0] >> 8);
                block[index1++] = (byte)(temp[index0] >> 16);
                block[index1++] = (byte)(temp[index0] >> 24);
            }
        }
    }
}
