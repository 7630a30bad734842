/*
 * Derives and caches key material from a password and salt. DeriveKeys runs Pbkdf2DeriveBytes and
 * splits its output into an encryption key, a MAC key and a 2-byte password verifier. PrepareKeys
 * picks the salt before deriving, and the getters return whatever the most recent derivation
 * produced.
 */
namespace App.Messaging {
    internal sealed class AesState {
        internal byte[] encryptionKey;
        internal byte[] macKey;
        internal byte[] passwordVerifier;
        internal int keyLength;
        internal bool reuseSalt;
        internal byte[] salt = new byte[0];
        internal byte[] password = new byte[0];

        public AesState() {
        }

        public void SetReuseSalt(bool value) {
            reuseSalt = value;
        }

        public byte[] GetEncryptionKey() {
            return encryptionKey;
        }

        public byte[] GetMacKey() {
            return macKey;
        }

        public byte[] GetPasswordVerifier() {
            return passwordVerifier;
        }

        public byte[] GetSalt() {
            return this.salt;
        }

        public void DeriveKeys(byte[] password,byte[] salt,AesKeyStrength strength) {
            // Skips the work when password, salt and key length all match the last call; keyLength
            // starts at 0, which no strength yields, so the first call always derives.
            if (StringUtil2.BytesEqual(password, this.password) && StringUtil2.BytesEqual(salt, this.salt) && keyLength == strength.GetKeyLength()) {
                return;
            }
            Pbkdf2DeriveBytes derivation = new Pbkdf2DeriveBytes(password, salt, 1000);
            int length = strength.GetKeyLength();
            // The output is split in order: for a 32-byte key, 66 bytes give the encryption key at
            // 0-31, the MAC key at 32-63 and the verifier at 64-65.
            byte[] derived = derivation.GetBytes(2 + 2 * length);
            encryptionKey = new byte[length];
            macKey = new byte[length];
            passwordVerifier = new byte[2];
            ArrayUtil.Copy(derived, 0, encryptionKey, 0, length);
            ArrayUtil.Copy(derived, length, macKey, 0, length);
            ArrayUtil.Copy(derived, length * 2, passwordVerifier, 0, 2);
            // The caller's arrays themselves, not copies, become the cache key for the next
            // comparison.
            this.password = password;
            this.salt = salt;
            keyLength = strength.GetKeyLength();
        }

        public void PrepareKeys(byte[] password,AesKeyStrength strength) {
            byte[] newSalt = null;
            // Reuses the stored salt only when reuse is enabled and its length fits the requested
            // strength; otherwise a fresh random salt is generated.
            if (reuseSalt && this.salt.Length == strength.GetSaltLength()) {
                newSalt = this.salt;
            } else {
                newSalt = CryptographyHelper.GenerateRandomBytes(strength.GetSaltLength());
            }
            DeriveKeys(password, newSalt, strength);
        }
    }
}
