/*
 * Defines a symmetric algorithm with a 128-bit default block and a 256-bit default key, and an
 * encryptor and decryptor that run Cipher256Core over the base classes' WorkBlock. The algorithm
 * object holds the sizes and the mode and padding settings. CreateEncryptor and CreateDecryptor
 * pass these on, with the block size converted from bits to bytes, to transforms that expand the
 * key once in their constructor and then transform one block per call.
 */
namespace App.Messaging {
    internal class Cipher256Algorithm : SymmetricCipherBase {
        public Cipher256Algorithm() {
            legalKeySizes = new KeySizeRange[] {
                new KeySizeRange(128, 256, 64)
            };
            legalBlockSizes = new KeySizeRange[] {
                new KeySizeRange(128, 256, 64)
            };
            blockSize = 128;
            feedbackSize = 128;
            keySize = 256;
            cipherMode = ReportKind.Summary;
            paddingMode = ResultState.Pending;
        }

        public override void GenerateKey() {
            // keySize is in bits, so the default 256 gives a 32-byte random key; the IV length
            // follows feedbackSize, so 128 bits gives 16 bytes.
            SetKey(CryptoHelper.GenerateRandomBytes(keySize/8));
        }

        public override void GenerateIV() {
            SetIV(CryptoHelper.GenerateRandomBytes(feedbackSize/8));
        }

        public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv) {
            // blockSize/8 turns the 128-bit default into the 16-byte block length the transform
            // and ExpandKey work with.
            return new Cipher256Decryptor(key, iv, cipherMode, paddingMode, blockSize/8);
        }

        public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv) {
            return new Cipher256Encryptor(key, iv, cipherMode, paddingMode, blockSize/8);
        }
    }

    internal sealed class Cipher256Encryptor : StreamTransformBase {
        private uint[] roundKeys = new uint[120];
        private int blockBytes = Cipher256Core.DefaultBlockSize;
        private int rounds = 10;

        internal Cipher256Encryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int blockSize)
            : base(iv, blockSize, blockSize, mode, padding) {
            blockBytes = blockSize;
            // ExpandKey fills roundKeys and returns the round count that EncryptBlock needs later;
            // the second 120-word array is a scratch argument and is not kept.
            rounds = Cipher256Core.ExpandKey(key, blockSize, roundKeys, new uint[120]);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessKeystream() {
            Cipher256Core.EncryptBlock(WorkBlock, roundKeys, rounds, blockBytes);
        }
    }

    internal sealed class Cipher256Decryptor : BlockTransformBase {
        private uint[] roundKeys = new uint[120];
        private int blockBytes = Cipher256Core.DefaultBlockSize;
        private int rounds = 10;

        internal Cipher256Decryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int blockSize)
            : base(iv, blockSize, blockSize, mode, padding) {
            blockBytes = blockSize;
            // In the Errors and Totals modes the decryptor keeps the same schedule as the
            // encryptor and later runs EncryptBlock. In any other mode it keeps the array passed
            // as ExpandKey's fourth argument and runs DecryptBlock.
            if (Mode == ReportKind.Errors || Mode == ReportKind.Totals) {
                rounds = Cipher256Core.ExpandKey(key, blockSize, roundKeys, new uint[120]);
            } else {
                rounds = Cipher256Core.ExpandKey(key, blockSize, new uint[120], roundKeys);
            }
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlockCipher() {
            if (Mode == ReportKind.Errors || Mode == ReportKind.Totals) {
                Cipher256Core.EncryptBlock(WorkBlock, roundKeys, rounds, blockBytes);
            } else {
                Cipher256Core.DecryptBlock(WorkBlock, roundKeys, rounds, blockBytes);
            }
        }
    }
}
