/*
 * Defines a 64-bit block algorithm and its encryptor and decryptor, which expand the key with
 * Cipher64Core once at construction and then transform the base classes' WorkBlock with that
 * schedule. The algorithm defaults to a 64-bit key and IV and passes its mode and padding settings
 * to each transform it creates.
 */
namespace App.Messaging {
    internal class Cipher64Algorithm : SymmetricCipherBase {
        public Cipher64Algorithm() {
            legalKeySizes = new KeySizeRange[] {
                new KeySizeRange(8, 128, 8)
            };
            legalBlockSizes = new KeySizeRange[] {
                new KeySizeRange(64, 64, 0)
            };
            blockSize = 64;
            feedbackSize = 64;
            keySize = 64;
            cipherMode = ReportKind.Summary;
            paddingMode = ResultState.Pending;
        }

        public override void GenerateKey() {
            // With keySize 64 and feedbackSize 64, GenerateKey and GenerateIV each draw 8 random
            // bytes, matching the 8-byte block.
            SetKey(CryptoHelper.GenerateRandomBytes(keySize/8));
        }

        public override void GenerateIV() {
            SetIV(CryptoHelper.GenerateRandomBytes(feedbackSize/8));
        }

        public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv) {
            return new Cipher64Decryptor(key, iv, cipherMode, paddingMode);
        }

        public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv) {
            return new Cipher64Encryptor(key, iv, cipherMode, paddingMode);
        }
    }

    internal sealed class Cipher64Encryptor : StreamTransformBase {
        private int[] keySchedule;

        internal Cipher64Encryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding)
            : base(iv, 8, 8, mode, padding) {
            this.keySchedule = Cipher64Core.ExpandKey(key);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessKeystream() {
            Cipher64Core.EncryptBlock(WorkBlock, keySchedule);
        }
    }

    internal sealed class Cipher64Decryptor : BlockTransformBase {
        private int[] keySchedule;

        internal Cipher64Decryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding)
            : base(iv, 8, 8, mode, padding) {
            // Both branches build the same schedule; only ProcessBlockCipher's choice of routine
            // depends on the mode.
            if (Mode == ReportKind.Errors || Mode == ReportKind.Totals) {
                keySchedule = Cipher64Core.ExpandKey(key);
            } else {
                keySchedule = Cipher64Core.ExpandKey(key);
            }
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlockCipher() {
            // In the Errors and Totals modes decryption runs the forward EncryptBlock on
            // WorkBlock, as the encryptor does; other modes use DecryptBlock.
            if (Mode == ReportKind.Errors || Mode == ReportKind.Totals) {
                Cipher64Core.EncryptBlock(WorkBlock, keySchedule);
            } else {
                Cipher64Core.DecryptBlock(WorkBlock, keySchedule);
            }
        }
    }
}
