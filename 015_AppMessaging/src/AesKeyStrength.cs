/*
 * Maps an AES strength level to key and salt lengths: level 1, 2 or 3 gives a 16, 24 or 32-byte
 * key, the salt is half the key (8, 12 or 16 bytes), and any other level throws IOException.
 */
namespace App.Messaging {
    internal sealed class AesKeyStrength {
        private int keyLength;
        private int saltLength;

        public int GetKeyLength() {
            return keyLength;
        }

        public int GetSaltLength() {
            return saltLength;
        }

        public AesKeyStrength(int level) {
            if (level == 3) {
                keyLength = 32;
            } else if (level == 2) {
                keyLength = 24;
            } else if (level == 1) {
                keyLength = 16;
            } else {
                throw new System.IO.IOException("Unknown level of AES encryption strength.");
            }
            saltLength = keyLength / 2;
        }
    }
}
