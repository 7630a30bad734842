/*
 * Implements RSA encryption, decryption, signing and verification on a key held in big-number
 * fields. Encryption uses PKCS #1 v1.5 or OAEP padding, and signatures use PKCS #1 v1.5 or PSS
 * encoding. The public entry points pick a padding, hash the input when needed and hand a byte
 * block to an encoder or decoder. That encoder or decoder calls PublicTransform or
 * PrivateTransform for the raw modular exponentiation. The encode, decode, sign and verify paths
 * all read the shared key fields, which ImportParameters sets and ClearKeys nulls. The export
 * methods fill those fields by generating a new pair when no modulus is set.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Messaging {
    //
    // RSA key
    //
    internal sealed class RsaPkcs1Algorithm : IAsymmetricCipher {
        /// <summary>
        /// A null modulus means no key is loaded, and the encoders, decoders, signers and verifiers
        /// then throw. The other fields may each be null after ImportParameters, depending on which
        /// parameters were supplied.
        /// </summary>
        private BigNumber2 modulus;
        private BigNumber2 publicExponent;
        /// <summary>
        /// PrivateTransform uses d only when the CRT set is incomplete, and ImportParameters
        /// derives missing dp and dq from it.
        /// </summary>
        private BigNumber2 privateExponent;
        private BigNumber2 primeP;
        private BigNumber2 primeQ;
        /// <summary>
        /// Holds q^-1 mod p, as key generation computes it and as the recombination in
        /// PrivateTransform requires.
        /// </summary>
        private BigNumber2 inverseQ;
        /// <summary>
        /// dp and dq are the CRT exponents. When ImportParameters derives them, they are d reduced
        /// mod p-1 and mod q-1.
        /// </summary>
        private BigNumber2 dp;
        private BigNumber2 dq;
        /// <summary>
        /// Only ImportParameters reads this flag. When it is true, a modulus whose bit length is
        /// outside the legal sizes is rejected before any key field changes.
        /// </summary>
        private bool checkKeySize;

        // Hashes of the empty label, then RSA DigestInfo DER prefixes for hash algorithms

        private static byte[] emptySha1Hash = { 0xda, 0x39, 0xa3, 0xee, 0x5e, 0x6b, 0x4b, 0x0d, 0x32, 0x55, 0xbf, 0xef, 0x95, 0x60, 0x18, 0x90, 0xaf, 0xd8, 0x07, 0x09 };
        private static byte[] emptySha224Hash = { 0xd1, 0x4a, 0x02, 0x8c, 0x2a, 0x3a, 0x2b, 0xc9, 0x47, 0x61, 0x02, 0xbb, 0x28, 0x82, 0x34, 0xc4, 0x15, 0xa2, 0xb0, 0x1f, 0x82, 0x8e, 0xa6, 0x2a, 0xc5, 0xb3, 0xe4, 0x2f };
        private static byte[] emptySha256Hash = { 0xe3, 0xb0, 0xc4, 0x42, 0x98, 0xfc, 0x1c, 0x14, 0x9a, 0xfb, 0xf4, 0xc8, 0x99, 0x6f, 0xb9, 0x24, 0x27, 0xae, 0x41, 0xe4, 0x64, 0x9b, 0x93, 0x4c, 0xa4, 0x95, 0x99, 0x1b, 0x78, 0x52, 0xb8, 0x55 };
        private static byte[] emptySha384Hash = { 0x38, 0xb0, 0x60, 0xa7, 0x51, 0xac, 0x96, 0x38, 0x4c, 0xd9, 0x32, 0x7e, 0xb1, 0xb1, 0xe3, 0x6a, 0x21, 0xfd, 0xb7, 0x11, 0x14, 0xbe, 0x07, 0x43, 0x4c, 0x0c, 0xc7, 0xbf, 0x63, 0xf6, 0xe1, 0xda, 0x27, 0x4e, 0xde, 0xbf, 0xe7, 0x6f, 0x65, 0xfb, 0xd5, 0x1a, 0xd2, 0xf1, 0x48, 0x98, 0xb9, 0x5b };
        private static byte[] emptySha512Hash = { 0xcf, 0x83, 0xe1, 0x35, 0x7e, 0xef, 0xb8, 0xbd, 0xf1, 0x54, 0x28, 0x50, 0xd6, 0x6d, 0x80, 0x07, 0xd6, 0x20, 0xe4, 0x05, 0x0b, 0x57, 0x15, 0xdc, 0x83, 0xf4, 0xa9, 0x21, 0xd3, 0x6c, 0xe9, 0xce, 0x47, 0xd0, 0xd1, 0x3c, 0x5d, 0x85, 0xf2, 0xb0, 0xff, 0x83, 0x18, 0xd2, 0x87, 0x7e, 0xec, 0x2f, 0x63, 0xb9, 0x31, 0xbd, 0x47, 0x41, 0x7a, 0x81, 0xa5, 0x38, 0x32, 0x7a, 0xf9, 0x27, 0xda, 0x3e };
        /// <summary>
        /// SignPkcs1 and VerifyPkcs1 read the last byte of each prefix as the hash length that
        /// prefix requires.
        /// </summary>
        private static byte[] md2Prefix = { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x02, 0x05, 0x00, 0x04, 0x10 };
        private static byte[] md5Prefix = { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x05, 0x05, 0x00, 0x04, 0x10 };
        private static byte[] sha1Prefix = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };
        private static byte[] sha256Prefix = { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
        private static byte[] sha384Prefix = { 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
        private static byte[] sha512Prefix = { 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };
        private static byte[] sha224Prefix = { 0x30, 0x2d, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x04, 0x05, 0x00, 0x04, 0x1c };
        private static byte[] ripeMd160Prefix = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x24, 0x03, 0x02, 0x01, 0x05, 0x00, 0x04, 0x14 };
        /// <summary>
        /// SignPkcs1 and VerifyPkcs1 compare this prefix by reference, not by content, to select
        /// the layout without a DigestInfo header. Its single byte serves as the hash length in
        /// their checks.
        /// </summary>
        private static byte[] md5Sha1Prefix = { 0x24 };
        /// <summary>
        /// Empty prefix. SignPkcs1 skips the hash length check for it and places the raw hash right
        /// after the zero separator.
        /// </summary>
        private static byte[] noPrefix = new byte[0];

        /// <summary>
        /// Maps a hash object to its prefix by runtime type. The first matching test wins, so the
        /// order matters if one of these types derives from another. Any unlisted type throws
        /// CryptoException.
        /// </summary>
        private static byte[] GetDigestInfoPrefix(HashAlgorithmBase hash) {
            if (hash is Md5Hash)
                return md5Prefix;
            if (hash is Md2Hash)
                return md2Prefix;
            if (hash is Sha1Digest)
                return sha1Prefix;
            if (hash is Sha224Digest)
                return sha224Prefix;
            if (hash is Sha256Digest)
                return sha256Prefix;
            if (hash is Sha384Digest)
                return sha384Prefix;
            if (hash is LongDigest)
                return sha512Prefix;
            if (hash is Md5Sha1Hash)
                return md5Sha1Prefix;
            if (hash is RipeMd160Hash)
                return ripeMd160Prefix;
            throw new CryptoException("Unsupported hash.");
        }

        /// <summary>
        /// Maps a name to its prefix case-insensitively by upper-casing it. A null name selects the
        /// SHA-1 prefix, and both RIPEMD-160 spellings give the same prefix. Unknown names throw
        /// CryptoException.
        /// </summary>
        private static byte[] GetDigestInfoPrefix(string hashName) {
            if (hashName != null)
                hashName = hashName.ToUpper();
            if ((hashName == null) || (hashName.Equals("SHA1")))
                return sha1Prefix;
            if (hashName.Equals("MD5"))
                return md5Prefix;
            if (hashName.Equals("MD2"))
                return md2Prefix;
            if (hashName.Equals("SHA256"))
                return sha256Prefix;
            if (hashName.Equals("SHA384"))
                return sha384Prefix;
            if (hashName.Equals("SHA512"))
                return sha512Prefix;
            if (hashName.Equals("SHA224"))
                return sha224Prefix;
            if (hashName.Equals("RIPEMD160") || hashName.Equals("RIPEMD-160"))
                return ripeMd160Prefix;
            if (hashName.Equals("MD5SHA1"))
                return md5Sha1Prefix;
            throw new CryptoException("Unsupported hash.");
        }

        /// <summary>
        /// A string goes to CryptographyHelper.CreateHashAlgorithm. An existing HashAlgorithmBase
        /// is returned as is, so the caller's instance and its state are reused. Any other type
        /// throws ArgumentException.
        /// </summary>
        private static HashAlgorithmBase GetHashAlgorithm(object hashAlgorithm) {
            if (hashAlgorithm == null)
                throw new ArgumentNullException("halg");
            HashAlgorithmBase hash;
            if (hashAlgorithm is string)
                hash = CryptographyHelper.CreateHashAlgorithm((string) hashAlgorithm);
            else
                if (hashAlgorithm is HashAlgorithmBase)
                    hash = (HashAlgorithmBase) hashAlgorithm;
                else
                    throw new ArgumentException("RSA requires a hash.");
            return hash;
        }

        //
        // public constructors
        //

        public RsaPkcs1Algorithm()
            : this (false) {}

        /// <summary>
        /// Legal sizes run from 384 to 4096 bits in steps of 8. The 1024-bit default is the size
        /// key generation targets when no key has been imported.
        /// </summary>
        public RsaPkcs1Algorithm(bool checkKeySize) {
            this.checkKeySize = checkKeySize;
            LegalKeySizesValue = new KeySizes[] { new KeySizes(384, 4096, 8) };
            KeySizeValue = 1024;
        }

        /// <summary>
        /// Raises the input, taken as a positive number, to the public exponent mod the modulus,
        /// then left-pads with zeros to KeySizeValue/8 bytes. For a 1024-bit key a 127-byte result
        /// becomes 128 bytes. KeySizeValue/8 rounds down, so callers that need the full key length
        /// pad again with PadToLength.
        /// </summary>
        private byte[] PublicTransform(byte[] input) {
            if ((modulus == null) || (publicExponent == null))
                throw new CryptoException("RSA parameters not set (public key data missing).");
            BigNumber2 value = new BigNumber2(1, input);
            byte[] result = CryptographyHelper.ToUnsignedBytes(value.ModPow(publicExponent, modulus));
            if (result.Length < KeySizeValue / 8) {
                byte[] padded = new byte[KeySizeValue / 8];
                Platform.CopyBytes(result, 0, padded, padded.Length - result.Length, result.Length);
                result = padded;
            }
            return result;
        }

        /// <summary>
        /// Needs either d with the modulus, or p, q and inverseQ. The CRT branch runs only when dp
        /// and dq are also present. Otherwise it falls back to one exponentiation with d, and
        /// throws if d or the modulus is missing.
        /// </summary>
        private byte[] PrivateTransform(byte[] input) {
            if (privateExponent == null || modulus == null) {
                if (primeP == null || primeQ == null || inverseQ == null)
                    throw new CryptoException("RSA parameters not set (private key data missing).");
            }
            BigNumber2 value = new BigNumber2(1, input);
            byte[] result = null;
            if ((dp != null) && (dq != null) && (primeP != null) && (primeQ != null) && (inverseQ != null)) {
                // See HAC 14.75 (note 14.76)
                BigNumber2 m1, m2, h, hq, sum;
                // CRT recombination: m1 = c^dp mod p, m2 = c^dq mod q, h = (m1 - m2)·qInv mod p,
                // result = m2 + q·h. For a consistent key this equals c^d mod n at the cost of two
                // half-size exponentiations.
                m1 = value.ModPow(dp, primeP);
                m2 = value.ModPow(dq, primeQ);
                h = m1.Subtract(m2).Multiply(inverseQ).Mod(primeP);
                hq = primeQ.Multiply(h);
                sum = m2.Add(hq);
                result = sum.ToByteArray();
            } else {
                if ((privateExponent != null) && (modulus != null))
                    result = value.ModPow(privateExponent, modulus).ToByteArray();
                else
                    throw new CryptoException("RSA parameters not set (private key data missing).");
            }
            // At most one leading zero byte is removed. Callers then either right-align the result
            // into a key-length buffer, as DecryptOaep does, or pad it, as the signers do.
            if (result[0] == 0) {
                // Strip the leading zero byte, needed for the decryption which must fit
                // into the key bounds
                byte[] stripped = new byte[result.Length - 1];
                Array.Copy(result, 1, stripped, 0, stripped.Length);
                result = stripped;
            }
            return result;
        }

        // PKCS #1 decoding: EME-OAEP

        internal byte[] DecryptOaep(byte[] data, byte[] label, object hashAlgorithm, string mgfHashName) {
            // Reverses EncodeOaep. Without a hash argument it assumes a 20-byte hash and hashes a
            // non-empty label with SHA-1. Both sides must use the same hash and MGF hash name.
            if (data == null)
                throw new ArgumentNullException("rgb");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");
            int hashLength = 20;
            HashAlgorithmBase hash = null;
            if (hashAlgorithm != null) {
                hash = GetHashAlgorithm(hashAlgorithm);
                hashLength = CryptographyHelper.GetHashStateBits(hash) / 8;
            }

            // Calculate key size
            int keyLength = (modulus.BitLength() + 7) / 8;
            // A key shorter than 2·hashLength + 2 bytes cannot hold the encoding. With SHA-1 that
            // limit is 42 bytes; with SHA-256 (32-byte hash) it is 66 bytes.
            if (keyLength < 2 * hashLength + 2)
                throw new CryptoException("RSA key too short.");

            byte[] decrypted = this.PrivateTransform(data);
            if (decrypted.Length > keyLength) // Length
                throw new CryptoException("Invalid cipher text length.");

            // Step 2b
            byte[] encoded = new byte[keyLength];
            // PrivateTransform may have dropped the leading zero, so right-aligning into keyLength
            // bytes restores the 0x00 that the check below expects at encoded[0].
            Array.Copy(decrypted, 0, encoded, keyLength - decrypted.Length, decrypted.Length);

            Mgf1Generator mgf = new Mgf1Generator();
            // A hash name that SetHashName rejects is ignored, and the generator keeps its own
            // setting. Unmasking only succeeds if the encoder ended up with the same setting.
            if (!StringUtil2.IsNullOrEmpty(mgfHashName)) {
                try {
                    mgf.SetHashName(mgfHashName);
                }
                catch (Exception) {}
            }

            // Step 3b:
            byte[] db = new byte[keyLength - hashLength - 1];
            // The block is 0x00, then the masked seed (hashLength bytes), then the masked DB
            // (keyLength - hashLength - 1 bytes); for 128 bytes and SHA-1 that is 1 + 20 + 107.
            // The seed mask comes from the still-masked DB, so it must be removed before the DB
            // mask, which comes from the recovered seed.
            Array.Copy(encoded, hashLength + 1, db, 0, keyLength - hashLength - 1);
            byte[] seedMask = mgf.Transform(db, hashLength);
            byte[] seed = new byte[hashLength];
            for (int i = 0; i < hashLength; i++)
                seed[i] = (byte) (encoded[i+1] ^ seedMask[i]);
            byte[] dbMask = mgf.Transform(seed, db.Length);
            for (int i = 0; i < db.Length; i++)
                db[i] ^= dbMask[i];
            // Step 3g
            int check = (int) encoded[0];

            byte[] labelHash;
            // An empty or null label uses the stored empty-input hash matching hashLength, with
            // the SHA-1 value for any unlisted length. A non-empty label is hashed with the chosen
            // hash, or with SHA-1 if none was given.
            if (label == null || label.Length == 0) {
                if (hashLength == 20) {
                    labelHash = emptySha1Hash;
                }
                else if (hashLength == 28) { // SHA224
                    labelHash = emptySha224Hash;
                }
                else if (hashLength == 32) { // SHA256
                    labelHash = emptySha256Hash;
                }
                else if (hashLength == 48) { // SHA384
                    labelHash = emptySha384Hash;
                }
                else if (hashLength == 64) { // SHA512
                    labelHash = emptySha512Hash;
                }
                else {
                    labelHash = emptySha1Hash;
                }
            }
            else
                if (hash != null)
                    labelHash = hash.ComputeHash(label);
                else
                    labelHash = CryptographyHelper.CreateHashAlgorithm("SHA1").ComputeHash(label);

            for (int i = 0; i < hashLength; i++)
                check |= db[i] ^ labelHash[i];

            int index;
            // Step 3e, 3f
            for (index = hashLength; index < keyLength - hashLength - 2; index++) {
                if (db[index] != 0)
                    break;
            }
            check |= db[index] ^ 0x1;

            // Step 3h
            if (check != 0)
                throw new CryptoException("Invalid cipher text length.");

            // Step 3i
            index++;
            // The message is everything after the 0x01 separator, so a separator in the last DB
            // byte yields an empty array.
            byte[] message = new byte[db.Length - index];
            Array.Copy(db, index, message, 0, db.Length - index);
            return message;
        }

        // PKCS #1 decoding: EME-PKCS1-v1_5

        internal byte[] DecryptPkcs1(byte[] data) {
            // Expects the decrypted block, minus the zero PrivateTransform drops, to start with a
            // type byte no greater than 2, followed by nonzero padding and a zero separator.
            if (data == null)
                throw new ArgumentNullException("rgb");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");
            int keyLength = (modulus.BitLength() + 7) / 8;
            // Eleven bytes is the fixed overhead: 0x00, the type byte, eight padding bytes and the
            // separator.
            if (keyLength < 11) // Length
                throw new CryptoException("RSA key too short to decrypt message.");
            byte[] decrypted = this.PrivateTransform(data);
            if (decrypted.Length > keyLength) // Length
                throw new CryptoException("Invalid cipher text length.");
            if (((int) decrypted[0] & 0xff) > 0x02)
                throw new CryptoException(invalidCipherTextMessage);
            int index;
            // Finds the first zero from index 1. It must exist and sit at index 9 or later, so at
            // least eight padding bytes precede it. For example, [02, eight nonzero bytes, 00,
            // 'h', 'i'] gives index 9 and a 2-byte message.
            for (index = 1; (index < decrypted.Length) && (decrypted[index] != 0); index++);
            if (index < 9)
                throw new CryptoException(invalidCipherTextMessage);
            if (index == decrypted.Length)
                throw new CryptoException(invalidCipherTextMessage);
            byte[] message = new byte[decrypted.Length - index - 1];
            Array.Copy(decrypted, index+1, message, 0, message.Length);
            return message;
        }

        /// <summary>
        /// Passes no label, hash or MGF name, so OAEP falls back to a 20-byte hash and the empty
        /// SHA-1 label hash.
        /// </summary>
        public byte[] DecryptSimple(byte[] data, bool useOaep) {
            return Decrypt(data, useOaep, null, null, null);
        }

        public byte[] Decrypt(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName) {
            if (useOaep) {
                return DecryptOaep(data, label, hashAlgorithm, mgfHashName);
            } else {
                return DecryptPkcs1(data);
            }
        }

        /// <summary>
        /// Key decryption always uses PKCS #1 v1.5 padding, matching EncryptKey.
        /// </summary>
        public override byte[] DecryptKey(byte[] data) {
            return DecryptPkcs1(data);
        }

        /// <summary>
        /// Builds DB = label hash, padding string, 0x01, message. It masks DB and a random seed
        /// against each other and applies the public transform to 0x00, masked seed, masked DB.
        /// </summary>
        internal byte[] EncodeOaep(byte[] message, byte[] padding, RandomNumberGenerator random, byte[] label, object hashAlgorithm, string mgfHashName) {
            if (message == null)
                throw new ArgumentNullException("rgb");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");

            int hashLength = 20;
            HashAlgorithmBase hash = null;

            if (hashAlgorithm != null) {
                hash = GetHashAlgorithm(hashAlgorithm);
                hashLength = CryptographyHelper.GetHashStateBits(hash) / 8;
            }

            // Calculate key size
            int keyLength = (modulus.BitLength() + 7) / 8;
            // A 128-byte key with SHA-1 carries at most 128 - 40 - 2 = 86 message bytes.
            if (message.Length > (keyLength - 2*hashLength - 2))
                throw new CryptoException("Message too long.");

            // db starts zeroed, so any part of the padding string that the padding argument does
            // not fill stays zero.
            byte[] db = new byte[keyLength - hashLength - 1];
            byte[] labelHash = null;
            // Fill lHash into DB
            if (label == null || label.Length == 0) {
                if (hashLength == 20) {
                    labelHash = emptySha1Hash;
                }
                else if (hashLength == 28) { // SHA224
                    labelHash = emptySha224Hash;
                }
                else if (hashLength == 32) { // SHA256
                    labelHash = emptySha256Hash;
                }
                else if (hashLength == 48) { // SHA384
                    labelHash = emptySha384Hash;
                }
                else if (hashLength == 64) { // SHA512
                    labelHash = emptySha512Hash;
                }
                else {
                    labelHash = emptySha1Hash;
                }
            } else if (hash != null)
                labelHash = hash.ComputeHash(label);
            else
                labelHash = CryptographyHelper.CreateHashAlgorithm("SHA1").ComputeHash(label);

            int offset = 0;
            Array.Copy(labelHash, 0, db, offset, labelHash.Length);
            offset += hashLength;

            // Fill PS into DB
            int paddingLength = keyLength - message.Length - 2*hashLength - 2;

            // fill with optionally supplied random data
            if ((paddingLength > 0) && (padding != null)) {
                // Supplied padding longer than the room is cut to paddingLength. Shorter padding
                // fills from the start and leaves the rest zero.
                if (padding.Length <= paddingLength) {
                    Array.Copy(padding, 0, db, offset, padding.Length);
                }
                else {
                    Array.Copy(padding, 0, db, offset, paddingLength);
                }
            }

            offset += paddingLength;

            // Fill separator byte into DB
            db[offset++] = 0x01;

            // Fill M into DB
            Array.Copy(message, 0, db, offset, message.Length);

            Mgf1Generator mgf = new Mgf1Generator();
            if (!StringUtil2.IsNullOrEmpty(mgfHashName)) {
                try {
                    mgf.SetHashName(mgfHashName);
                }
                catch (Exception) {}
            }

            // Fill Seed into DB
            byte[] seed = CryptographyHelper.GenerateRandomBytesFrom(random, hashLength);

            // The DB mask comes from the unmasked seed, and the seed mask from the masked DB.
            // DecryptOaep undoes them in the opposite order, so this order must be kept.
            byte[] dbMask = mgf.Transform(seed, db.Length);
            // xor MGF1 result into DB
            int i = 0;
            for (i = 0; i < db.Length; i++) {
                db[i] ^= dbMask[i];
            }

            byte[] seedMask = mgf.Transform(db, hashLength);

            for (i = 0; i < hashLength; i++) {
                seed[i] ^= seedMask[i];
            }

            // Fill result
            byte[] encoded = new byte[keyLength];
            // encoded[0] stays zero, which keeps the block numerically below the modulus.
            Array.Copy(seed, 0, encoded, 1, hashLength);
            Array.Copy(db, 0, encoded, hashLength+1, db.Length);

            // Step 4g
            return PublicTransform(encoded);
        }

        // PKCS #1 encoding: EME-PKCS1-v1_5

        internal byte[] EncodePkcs1(byte[] message, RandomNumberGenerator random) {
            if (message == null)
                throw new ArgumentNullException("rgb");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");

            // Calculate key size
            int keyLength = (modulus.BitLength() + 7) / 8;
            // The 11 overhead bytes are 0x00, 0x02, at least eight padding bytes and a zero
            // separator. A 128-byte key therefore carries at most 117 message bytes.
            if (message.Length > (keyLength - 11)) // Length
                throw new CryptoException("Message too long.");
            byte[] encoded = new byte[keyLength];
            // Layout is 0x00, 0x02, nonzero padding, 0x00, message. Byte 0 and the separator at
            // keyLength - message.Length - 1 keep their zero initial value.
            encoded[1] = 0x02;
            CryptographyHelper.FillRandomRange(encoded, 2, keyLength - message.Length - 3);
            // Zeros in the random padding become 0x01, so the first zero after byte 1 is the
            // separator DecryptPkcs1 searches for. For 128 bytes and a 10-byte message the padding
            // covers indexes 2..116.
            for (int i = 2; i < keyLength - message.Length - 1; i++) {
                if (encoded[i] == 0) {
                    encoded[i] = 0x01;
                }
            }
            Array.Copy(message, 0, encoded, keyLength - message.Length, message.Length);
            return PublicTransform(encoded);
        }

        public byte[] EncryptDefault(byte[] data, bool useOaep) {
            return Encrypt(data, useOaep, null, null, null);
        }

        /// <summary>
        /// Creates a fresh RandomNumberGenerator on each call. OAEP receives no padding argument,
        /// so its padding string stays all zero.
        /// </summary>
        public byte[] Encrypt(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName) {
            if (useOaep) {
                return EncodeOaep(data, null, RandomNumberGenerator.Create(), label, hashAlgorithm, mgfHashName);
            } else {
                return EncodePkcs1(data, RandomNumberGenerator.Create());
            }
        }

        /// <summary>
        /// Key encryption always uses PKCS #1 v1.5 padding.
        /// </summary>
        public override byte[] EncryptKey(byte[] data) {
            return EncodePkcs1(data, RandomNumberGenerator.Create());
        }

        /// <summary>
        /// Generates a key with GenerateKeyPairInRange only when none is loaded and skipGeneration
        /// is false. With skipGeneration true and no key, ExportParameters still generates one, via
        /// GenerateKeyPair.
        /// </summary>
        public RSAParameters ExportKeyParameters(bool includePrivateParameters, bool skipGeneration) {
            if (modulus == null && !skipGeneration)
                GenerateKeyPairInRange();
            return ExportParameters(includePrivateParameters);
        }

        /// <summary>
        /// Generates a pair first when no modulus is set. Private members are exported only when
        /// includePrivateParameters is true.
        /// </summary>
        public override RSAParameters ExportParameters(bool includePrivateParameters) {
            if (modulus == null)
                GenerateKeyPair();
            RSAParameters parameters;
            parameters = new RSAParameters();
            parameters.Modulus = CryptographyHelper.ToUnsignedBytes(modulus);
            parameters.Exponent = CryptographyHelper.ToUnsignedBytes(publicExponent);
            if (includePrivateParameters) {
                parameters.P = CryptographyHelper.ToUnsignedBytes(primeP);
                parameters.Q = CryptographyHelper.ToUnsignedBytes(primeQ);
                parameters.DP = CryptographyHelper.ToUnsignedBytes(dp);
                parameters.DQ = CryptographyHelper.ToUnsignedBytes(dq);
                parameters.InverseQ = CryptographyHelper.ToUnsignedBytes(inverseQ);
                parameters.D = CryptographyHelper.ToUnsignedBytes(privateExponent);
            }
            return parameters;
        }

        /// <summary>
        /// Validates the modulus and exponents before touching any field, so a rejected import
        /// leaves the previous key in place. A key may carry only the public exponent, only D, or
        /// both. The CRT fields are reset and then filled from the parameters or derived.
        /// </summary>
        public override void ImportParameters(RSAParameters parameters) {
            BigNumber2 newModulus = null;
            BigNumber2 exponent = null;
            BigNumber2 d = null;
            if (parameters.Modulus == null)
                throw new CryptoException("Missing RSA parameter: Modulus.");
            newModulus = new BigNumber2(1, parameters.Modulus);
            if (newModulus.Equals(BigNumber2.Zero))
                throw new CryptoException("Invalid RSA parameter: Modulus cannot be zero.");
            if ((parameters.Exponent == null) && (parameters.D == null))
                throw new CryptoException("Missing RSA parameters: Public or Private exponent must be present.");
            if (parameters.Exponent != null) {
                exponent = new BigNumber2(1, parameters.Exponent);
                if (exponent.Equals(BigNumber2.Zero))
                    throw new CryptoException("Invalid RSA parameter: Exponent cannot be zero.");
            }
            if (parameters.D != null) {
                d = new BigNumber2(1, parameters.D);
                if (d.Equals(BigNumber2.Zero))
                    throw new CryptoException("Invalid RSA paramete: D cannot be zero.");
            }
            if (checkKeySize && !CryptographyHelper.IsKeySizeValid(LegalKeySizesValue, newModulus.BitLength())) {
                CryptographyHelper.ThrowInvalidKeySize(LegalKeySizesValue);
            }
            // KeySizeValue follows the imported modulus bit length, even when it is not a multiple
            // of 8, and that is the size PublicTransform pads to.
            KeySizeValue = newModulus.BitLength();
            modulus = newModulus;
            publicExponent = exponent;
            privateExponent = d;
            primeP = null;
            primeQ = null;
            dp = null;
            dq = null;
            inverseQ = null;
            // Empty arrays count as absent for P, Q, DP, DQ and InverseQ, but not for the modulus
            // and exponents checked above.
            if (!((parameters.P == null) || (parameters.P.Length == 0))) {
                primeP = new BigNumber2(1, parameters.P);
            }
            if (!((parameters.Q == null) || (parameters.Q.Length == 0))) {
                primeQ = new BigNumber2(1, parameters.Q);
            }
            if (!((parameters.DP == null) || (parameters.DP.Length == 0))) {
                dp = new BigNumber2(1, parameters.DP);
            }
            else {
                // A missing CRT exponent is derived as d mod (prime - 1) when d and that prime are
                // both present.
                if (privateExponent != null && primeP != null)
                    dp = privateExponent.Mod(primeP.Subtract(BigNumber2.One));
            }
            if (!((parameters.DQ == null) || (parameters.DQ.Length == 0))) {
                dq = new BigNumber2(1, parameters.DQ);
            }
            else {
                if (privateExponent != null && primeQ != null)
                    dq = privateExponent.Mod(primeQ.Subtract(BigNumber2.One));
            }
            if (!((parameters.InverseQ == null) || (parameters.InverseQ.Length == 0))) {
                inverseQ = new BigNumber2(1, parameters.InverseQ);
            }
            else {
                // A missing InverseQ is derived as q^-1 mod p when both primes are present.
                if (primeP != null && primeQ != null)
                    inverseQ = primeQ.ModInverse(primeP);
            }
        }

        // Wrapper function for PKCS #1:1.5 signature algorithm
        private byte[] SignPkcs1(byte[] hash, byte[] prefix) {
            // Builds 0x00, 0x01, 0xFF padding, 0x00, prefix, hash, then applies the private
            // transform. An empty prefix skips the hash length check.
            if (hash == null)
                throw new ArgumentNullException("rgbHash");
            if ((prefix.Length != 0) && (hash.Length != prefix[prefix.Length-1]))
                throw new CryptoException("Hash size invalid.");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");

            // Calculate key size.
            // If bit size of modulus is not a multiple of 8,
            // add as many bits to the left of the encoded message
            // to fit. RFC 8017 specifies this, test vectors imply it.
            int keyLength = (modulus.BitLength() + 7) / 8;
            // With a 19-byte SHA-256 prefix and a 32-byte hash the key needs at least 62 bytes.
            if (keyLength < prefix.Length + hash.Length + 11)
                throw new CryptoException("RSA key too short to sign message.");

            byte[] encoded = new byte[keyLength];

            encoded[1] = 0x01;

            if (prefix != md5Sha1Prefix) {  // perform padding for all cases except MD5SHA1
                // Fill buffer with padding
                int headerOffset = keyLength - prefix.Length - hash.Length;
                for (int i = 2; i < headerOffset-1; i++)
                    encoded[i] = 0xff;
                // Fill in ASN.1 header and hash
                Array.Copy(prefix, 0, encoded, headerOffset, prefix.Length);
                Array.Copy(hash, 0, encoded, headerOffset+prefix.Length, hash.Length);
            }
            else {  // special case for MD5SHA1 without wrapping
                // The hash starts at keyLength - hash.Length, with the zero separator just before
                // it and 0xFF from index 2 up to that separator. No prefix bytes are written.
                int paddingEnd = keyLength - hash.Length - 3;
                for (int i = 2; i < paddingEnd+2; i++)
                    encoded[i] = 0xff;
                Array.Copy(hash, 0, encoded, paddingEnd+3, hash.Length);
            }

            byte[] signature = PrivateTransform(encoded);

            // The private transform may return fewer bytes than the key length, so the signature
            // is left-padded to keyLength.
            return PadToLength(signature, keyLength);
        }

        /// <summary>
        /// Left-pads with zeros, which keeps the numeric value. Data already at or over the length
        /// is returned unchanged, not truncated.
        /// </summary>
        private byte[] PadToLength(byte[] data, int length) {
            if (data.Length < length) {
                byte[] padded = new byte[length];
                Array.Copy(data, 0, padded, length - data.Length, data.Length);
                data = padded;
            }
            return data;
        }

        /// <summary>
        /// Uses emBits = modulus bit length - 1, so the encoded value stays below the modulus. An
        /// empty MGF hash name is rejected here, whereas the OAEP paths ignore it.
        /// </summary>
        private byte[] SignPss(byte[] hash, object hashAlgorithm, string mgfHashName, int saltLength, RandomNumberGenerator random) {
            if (mgfHashName == null || mgfHashName.Length == 0)
                throw new ArgumentNullException("mgf1HashAlg");
            if (hash == null)
                throw new ArgumentNullException("rgbHash");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");
            byte[] encoded = EncodePss(hash, hashAlgorithm, mgfHashName, modulus.BitLength()-1, saltLength, random);
            byte[] signature = PrivateTransform(encoded);
            int keyLength = (modulus.BitLength() + 7) / 8;
            return PadToLength(signature, keyLength);
        }

        // PKCS #1 encoding: EMSA-PSS-ENCODE

        private byte[] EncodePss(byte[] hash, object hashAlgorithm, string mgfHashName, int emBits, int saltLength, RandomNumberGenerator random) {
            // A negative saltLength selects a salt as long as the digest output, and 0 means no
            // salt. emLength must fit hash + salt + 2 bytes.
            HashAlgorithmBase digest = GetHashAlgorithm(hashAlgorithm);
            // A 2048-bit modulus gives emBits 2047 and emLength 256. A 2049-bit modulus gives
            // emBits 2048 and still emLength 256, one byte less than keyLength.
            int emLength = (emBits + 7) / 8;
            if (saltLength < 0)
                saltLength = CryptographyHelper.GetHashStateBits(digest) / 8;
            if (emLength < hash.Length + saltLength + 2)
                throw new CryptoException("RSA key too short to sign message.");

            // See RFC 8017 for explanation of EMSA-PSS-Encode:

            byte[] salt = new byte[0];

            // generate the salt
            if (saltLength > 0)
                salt = CryptographyHelper.GenerateRandomBytesFrom(random, saltLength);

            // Get H(M)
            byte[] h = new byte[hash.Length];
            // H is the digest's HashValue after eight zero bytes, the message hash and the salt
            // have been fed in that order. VerifyPssEncoding must feed the same sequence.
            byte[] zeros = new byte[8];
            digest.Transform(zeros, 0, zeros.Length, h, 0);  // hash eight zero bytes
            digest.Transform(hash, 0, hash.Length, h, 0);  // then the message hash

            digest.Process(salt, 0, salt.Length);  // then the salt
            h = digest.HashValue;

            // encode salt
            int dbLength = emLength - hash.Length - 1;
            // A rejected MGF hash name is ignored, and the generator keeps its own setting.
            Mgf1Generator mgf = new Mgf1Generator();
            try {
                mgf.SetHashName(mgfHashName);
            } catch (Exception) {}
            byte[] dbMask = mgf.Transform(h, dbLength);
            byte[] db = new byte[dbLength];
            // DB is zero padding, 0x01, then the salt at the end. For emLength 256, a 32-byte hash
            // and a 32-byte salt, dbLength is 223, the 0x01 sits at 190 and the salt at 191..222.
            db[dbLength - saltLength - 1] = 1;
            Array.Copy(salt, 0, db, dbLength - saltLength, saltLength);
            for (int i = 0; i < dbLength; i++)  // XOR
                db[i] ^= dbMask[i];

            // zero msb bits to ensure data representative is less than RSA encryption key
            int unusedBits = modulus.BitLength() - 1 & 0x07;
            // unusedBits is (bitLength - 1) & 7, since subtraction binds tighter than &. For 2048
            // bits it is 7, and the mask 0x7F clears the top bit of DB. For 2049 bits it is 0 and
            // nothing is cleared, as emLength is already shorter than the key.
            if (unusedBits > 0)
                db[0] &= (byte)(0xff>>(8-unusedBits));

            // construct EM
            byte[] encoded = new byte[dbLength + h.Length + 1];
            // EM is the masked DB, then H, then the 0xBC trailer, emLength bytes in all.
            Array.Copy(db, 0, encoded, 0, dbLength);
            Array.Copy(h, 0, encoded, dbLength, h.Length);
            encoded[encoded.Length - 1] = 0xBC;

            return encoded;
        }

        /// <summary>
        /// Hashes all of data and signs with PKCS #1 v1.5 using the prefix for that hash type.
        /// </summary>
        public byte[] SignData(byte[] data, object hashAlgorithm) {
            HashAlgorithmBase hash = GetHashAlgorithm(hashAlgorithm);
            return SignPkcs1(hash.ComputeHash(data), GetDigestInfoPrefix(hash));
        }

        public byte[] SignRange(byte[] buffer, int offset, int count, object hashAlgorithm) {
            // PKCS #1 v1.5 over the hash of buffer[offset .. offset+count).
            return SignRangeCore(buffer, offset, count, hashAlgorithm, false, "", 0);
        }

        public byte[] SignRangeWithOptions(byte[] buffer, int offset, int count, object hashAlgorithm, bool usePss, string mgfHashName) {
            // saltLength -1 lets PSS default the salt to the digest output length.
            return SignRangeCore(buffer, offset, count, hashAlgorithm, usePss, mgfHashName, -1);
        }

        /// <summary>
        /// On the PSS path hashAlgorithm goes to SignPss as passed, so a name is resolved again
        /// there, while a hash object is reused.
        /// </summary>
        public byte[] SignRangeCore(byte[] buffer, int offset, int count, object hashAlgorithm, bool usePss, string mgfHashName, int saltLength) {
            HashAlgorithmBase hash = GetHashAlgorithm(hashAlgorithm);

            if (usePss) {
                return SignPss(hash.ComputeHashSegment(buffer, offset, count), hashAlgorithm, mgfHashName, saltLength, RandomNumberGenerator.Create());
            } else {
                return SignPkcs1(hash.ComputeHashSegment(buffer, offset, count), GetDigestInfoPrefix(hash));
            }
        }

        /// <summary>
        /// Only an IOException from hashing the stream becomes a CryptoException; other exceptions
        /// pass through.
        /// </summary>
        public byte[] SignStream(Stream input, object hashAlgorithm) {
            HashAlgorithmBase hash = GetHashAlgorithm(hashAlgorithm);
            try {
                return SignPkcs1(hash.ComputeHashStream(input), GetDigestInfoPrefix(hash));
            }
            catch (IOException) {
                throw new CryptoException("Cannot read from input stream.");
            }
        }

        public byte[] SignWithHashName(byte[] hash, string hashName) {
            // Signs a precomputed hash. A null name selects the SHA-1 prefix, and the hash length
            // must match the prefix.
            return SignPkcs1(hash, GetDigestInfoPrefix(hashName));
        }

        public byte[] SignWithHashNameOptions(byte[] hash, string hashName, bool usePss, string mgfHashName, int saltLength) {
            if (usePss) {
                return SignPss(hash, hashName, mgfHashName, saltLength, RandomNumberGenerator.Create());
            } else {
                return SignPkcs1(hash, GetDigestInfoPrefix(hashName));
            }
        }

        /// <summary>
        /// On the PKCS #1 v1.5 path the hash goes in without a DigestInfo header, and its length is
        /// not checked.
        /// </summary>
        public byte[] SignPaddedHash(byte[] hash, bool usePss, string mgfHashName, int saltLength) {
            if (usePss) {
                return SignPss(hash, noPrefix, mgfHashName, saltLength, RandomNumberGenerator.Create());
            } else {
                return SignPkcs1(hash, noPrefix);
            }
        }

        public byte[] SignDefault(byte[] hash) {
            // PKCS #1 v1.5 over the raw hash with no prefix.
            return SignPaddedHash(hash, false, "", -1);
        }

        // PKCS #1 signature verification: RSASSA-PSS-VERIFY

        private bool VerifyPss(byte[] hash, object hashAlgorithm, string mgfHashName, byte[] signature, int saltLength) {
            if (hash == null)
                throw new ArgumentNullException("rgbHash");
            if (signature == null)
                throw new ArgumentNullException("rgbSignature");
            if (mgfHashName == null || mgfHashName.Length == 0)
                throw new ArgumentNullException("mgf1HashAlg");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");
            int keyLength = (modulus.BitLength() + 7) / 8;
            // The signature must be exactly keyLength bytes. The public-key result is left-padded
            // back to that length before decoding.
            if (signature.Length != keyLength) // Length
                throw new CryptoException("Invalid signature.");
            byte[] decrypted = PublicTransform(signature);
            byte[] encoded = PadToLength(decrypted, keyLength);
            return VerifyPssEncoding(hash, encoded, hashAlgorithm, mgfHashName, modulus.BitLength() - 1, saltLength);
        }

        // PKCS #1 signature verification: EMSA-PSS-VERIFY

        private bool VerifyPssEncoding(byte[] hash, byte[] encoded, object hashAlgorithm, string mgfHashName, int emBits, int saltLength) {
            // Mirrors EncodePss and returns false rather than throwing for a malformed encoding.
            HashAlgorithmBase digest = GetHashAlgorithm(hashAlgorithm);
            int hashLength = hash.Length;
            int emLength = (emBits + 7) / 8;
            if (saltLength < 0)
                saltLength = CryptographyHelper.GetHashStateBits(digest) / 8;
            if (emLength < hash.Length + saltLength + 2)
                return false;
            if (encoded[encoded.Length - 1] != 0xBC)
                return false;
            int unusedBits = modulus.BitLength() - 1 & 0x07;
            // 0xFF << unusedBits is an int. For a 2048-bit key (unusedBits 7) it tests only bit 7
            // of the first byte, which must be clear. For unusedBits 0 the whole first byte must
            // be zero.
            if ((encoded[0] & (0xFF << unusedBits)) != 0)
                return false;

            int dbLength = emLength - hashLength - 1;
            byte[] maskedDb = new byte[dbLength];
            byte[] h = new byte[hashLength];

            // Splits EM into the masked DB and H; the trailer byte after H was checked above.
            Array.Copy(encoded, 0, maskedDb, 0, maskedDb.Length);
            Array.Copy(encoded, maskedDb.Length, h, 0, hashLength);

            Mgf1Generator mgf = new Mgf1Generator();
            try {
                mgf.SetHashName(mgfHashName);
            }
            catch (Exception) {}
            byte[] dbMask = mgf.Transform(h, dbLength);

            byte[] db = new byte[dbLength];
            for (int i = 0; i < dbLength; i++)
                db[i] = (byte)(maskedDb[i] ^ dbMask[i]);

            if (unusedBits > 0)
                db[0] &= (byte)(0xff>>(8-unusedBits));
            int index = 0;

            // Skips leading zeros, stopping at the last DB byte at most, and the next byte must be
            // 0x01.
            for (; db[index] == 0 && index < dbLength-1; index++);

            if (db[index++] != 0x01)
                return false;

            // A positive saltLength requires exactly that many bytes after the 0x01. With 0 the
            // length is not checked and the salt is empty.
            if (saltLength > 0 && dbLength - index != saltLength)
                return false;

            byte[] salt = new byte[saltLength];
            Array.Copy(db, dbLength - saltLength, salt, 0, saltLength);

            byte[] zeros = new byte[8];
            byte[] expected = new byte[hashLength];
            // The digest is reset before H' is recomputed from eight zeros, the message hash and
            // the recovered salt.
            digest.Initialize();
            digest.Transform(zeros, 0, zeros.Length, expected, 0);  // hash eight zero bytes
            digest.Transform(hash, 0, hash.Length, expected, 0);  // then the message hash

            digest.Process(salt, 0, salt.Length);  // then the salt
            expected = digest.HashValue;

            // Returns false at the first differing byte.
            for (index = 0; index < h.Length; index++) {  // compare "hash" with decoded hash"
                if (h[index] != expected[index])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the public-key result for 0x00, 0x01, 0xFF padding, the zero separator, the
        /// prefix and the hash. The prefix must be non-empty, as its last byte is read as the
        /// expected hash length.
        /// </summary>
        private bool VerifyPkcs1(byte[] hash, byte[] prefix, byte[] signature, bool checkPrefix) {
            if (hash == null)
                throw new ArgumentNullException("rgbHash");
            if (signature == null)
                throw new ArgumentNullException("rgbSignature");
            if (hash.Length != prefix[prefix.Length-1])
                throw new CryptoException("Invalid hash size.");
            if (modulus == null)
                throw new CryptoException("RSA parameters not set.");
            int keyLength = (modulus.BitLength() + 7) / 8;
            if (keyLength < prefix.Length + hash.Length + 11)
                throw new CryptoException("RSA key too short to decrypt message.");
            byte[] decrypted = PublicTransform(signature);

            decrypted = PadToLength(decrypted, keyLength);

            if ((decrypted[0] != 0x00) || (decrypted[1] != 0x01))
                return false;
            // For keyLength 128 with SHA-1 (15-byte prefix, 20-byte hash) offset is 92. 0xFF must
            // fill 2..91, byte 92 must be zero, the prefix must fill 93..107 and the hash
            // 108..127.
            int offset = keyLength - prefix.Length - hash.Length - 1;
            int i;
            for (i = 2; i < offset; i++) {
                if (decrypted[i] != 0xff)
                    return false;
            }
            int j;
            // When checkPrefix is false, or for the MD5SHA1 prefix, the bytes between the padding
            // and the hash are skipped unchecked, but offset still moves past them.
            if (checkPrefix && (prefix != md5Sha1Prefix)) {
                if (decrypted[offset++] != 0)
                    return false;
                for (j = 0; j < prefix.Length; j++) {
                    if (prefix[j] != decrypted[offset+j])
                        return false;
                }
            }
            else {
                offset++;
            }
            offset += prefix.Length;
            int k = 0;
            while (k < hash.Length) {
                if (decrypted[offset] != hash[k])
                    return false;
                k++;
                offset++;
            }
            return true;
        }

        public bool VerifyHash(byte[] data, object hashAlgorithm, byte[] signature) {
            // Hashes data and checks a PKCS #1 v1.5 signature, including the prefix.
            return VerifyCore(data, hashAlgorithm, signature, false, null, 0, true);
        }

        public bool VerifyWithOptions(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string mgfHashName) {
            // saltLength -1 makes PSS expect a salt as long as the digest output.
            return VerifyCore(data, hashAlgorithm, signature, usePss, mgfHashName, -1, true);
        }

        public bool VerifyWithLength(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string mgfHashName, int saltLength) {
            return VerifyCore(data, hashAlgorithm, signature, usePss, mgfHashName, saltLength, true);
        }

        public bool VerifyCore(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string mgfHashName, int saltLength, bool checkPrefix) {
            // Data is hashed before dispatch, and PSS receives hashAlgorithm as passed.
            HashAlgorithmBase hash = GetHashAlgorithm(hashAlgorithm);

            if (usePss) {
                return VerifyPss(hash.ComputeHash(data), hashAlgorithm, mgfHashName, signature, saltLength);
            } else {
                return VerifyPkcs1(hash.ComputeHash(data), GetDigestInfoPrefix(hash), signature, checkPrefix);
            }
        }

        public bool VerifyHashName(byte[] hash, string hashName, byte[] signature) {
            // hashName also fills the MGF name argument, which only the PSS path would read, and
            // PSS is off here.
            return VerifyHashNameOptions(hash, hashName, signature, false, hashName, 0);
        }

        public bool VerifyHashNameOptions(byte[] hash, string hashName, byte[] signature, bool usePss, string mgfHashName, int saltLength) {
            return VerifyHashNameFull(hash, hashName, signature, usePss, mgfHashName, saltLength, true);
        }

        /// <summary>
        /// For precomputed hashes. The PKCS #1 v1.5 path takes its prefix from hashName, where null
        /// means SHA-1.
        /// </summary>
        public bool VerifyHashNameFull(byte[] hash, string hashName, byte[] signature, bool usePss, string mgfHashName, int saltLength, bool checkPrefix) {
            if (usePss) {
                return VerifyPss(hash, hashName, mgfHashName, signature, saltLength);
            } else {
                return VerifyPkcs1(hash, GetDigestInfoPrefix(hashName), signature, checkPrefix);
            }
        }

        /// <summary>
        /// Afterwards the encoders and decoders throw for lack of a modulus, and ExportParameters
        /// generates a new pair. KeySizeValue keeps its last value.
        /// </summary>
        public void ClearKeys() {
            // zero out these parameters
            modulus = null;
            publicExponent = null;
            privateExponent = null;
            primeP = null;
            primeQ = null;
            inverseQ = null;
            dp = null;
            dq = null;
        }

        //
        // private methods
        //

        private void GenerateKeyPairInRange() {
            publicExponent = new BigNumber2("65537"); // fixed
            Random random = new SecureRandom();
            BigNumber2 two = BigNumber2.ValueOf(2);
            // p comes from CryptographyHelper.ComputeModularSquareRoot with bounds 182·2^(n/2-8)
            // and 2^(n/2)-1 for key size n. For 1024 bits these are 182 shifted left by 504, and
            // 2^512 - 1.
            BigNumber2 lowerBound = BigNumber2.ValueOf(182).ShiftLeft(KeySizeValue/2 - 8);
            BigNumber2 upperBound = two.Pow(KeySizeValue/2).Subtract(BigNumber2.One);
            primeP = CryptographyHelper.ComputeModularSquareRoot(lowerBound, upperBound, BigNumber2.Zero, BigNumber2.One, random);

            for (;;) {
                // Each round takes a new q from BigNumber2(KeySizeValue/2, 100, random) and orders
                // the pair so primeP is the larger. The loop repeats until the product has exactly
                // KeySizeValue bits, since two 512-bit factors may give a 1023-bit product.
                primeQ = new BigNumber2(KeySizeValue/2, 100, random); // prime q
                if (primeP.CompareTo(primeQ) < 0) {  // ensure p > q -- some implementations need this relationship
                    BigNumber2 swap = primeP;
                    primeP = primeQ;
                    primeQ = swap;
                }
                modulus = primeP.Multiply(primeQ);
                if (modulus.BitLength() == KeySizeValue)
                    break;
            }

            // d is e^-1 mod (p-1)(q-1). dp and dq are e^-1 mod p-1 and mod q-1, which equal d
            // reduced by those moduli. inverseQ is q^-1 mod p. These are the values the CRT path
            // of PrivateTransform uses.
            BigNumber2 pMinusOne = primeP.Subtract(BigNumber2.One);
            BigNumber2 qMinusOne = primeQ.Subtract(BigNumber2.One);
            BigNumber2 phi = pMinusOne.Multiply(qMinusOne);
            privateExponent = publicExponent.ModInverse(phi);
            dp = publicExponent.ModInverse(pMinusOne);
            dq = publicExponent.ModInverse(qMinusOne);
            inverseQ = primeQ.ModInverse(primeP);
        }

        /// <summary>
        /// Draws both halves each round and keeps a pair only when the modulus has exactly
        /// KeySizeValue bits and d also fills KeySizeValue/8 bytes. Otherwise every value is drawn
        /// again.
        /// </summary>
        private void GenerateKeyPair() {
            publicExponent = new BigNumber2("65537"); // fixed
            Random random = new SecureRandom();
            for (;;) {
                primeP = new BigNumber2(KeySizeValue/2, 100, random); // prime p
                primeQ = new BigNumber2(KeySizeValue/2, 100, random); // prime q
                if (primeP.CompareTo(primeQ) < 0) {  // ensure p > q -- some implementations need this relationship
                    BigNumber2 swap = primeP;
                    primeP = primeQ;
                    primeQ = swap;
                }
                modulus = primeP.Multiply(primeQ);
                if (modulus.BitLength() == KeySizeValue) {
                    BigNumber2 pMinusOne = primeP.Subtract(BigNumber2.One);
                    BigNumber2 qMinusOne = primeQ.Subtract(BigNumber2.One);
                    BigNumber2 phi = pMinusOne.Multiply(qMinusOne);
                    privateExponent = publicExponent.ModInverse(phi);
                    dp = publicExponent.ModInverse(pMinusOne);
                    dq = publicExponent.ModInverse(qMinusOne);
                    inverseQ = primeQ.ModInverse(primeP);

                    // the generated private exponent may be one byte too short
                    if ((privateExponent.BitLength() + 7) / 8 == KeySizeValue / 8)
                        break;
                }
            }
        }

        /// <summary>
        /// A Random backed by RandomNumberGenerator, passed to BigNumber2 and to the bounded search
        /// during key generation.
        /// </summary>
        private sealed class SecureRandom : Random {
            private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

            protected override double Sample() {
                byte[] buffer = new byte[8];
                generator.GetBytes(buffer);
                // Keeps the top 53 of 64 random bits and scales by 2^-53, giving a double in [0,
                // 1) on an even grid.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) * (1.0 / (1UL << 53));
            }

            public override int Next() {
                // Scales Sample into the range 0 to int.MaxValue - 1.
                return (int) (Sample() * int.MaxValue);
            }

            public override void NextBytes(byte[] buffer) {
                // Fills the buffer straight from the generator, bypassing Sample.
                generator.GetBytes(buffer);
            }
        }

        //
        // public properties
        //

        public override string GetKeyExchangeName() {
            // Constant name, the same value the KeyExchangeName property returns.
            return "RSA-PKCS1-KeyEx";
        }

        /// <summary>
        /// Constant identifier string, the same one the SignatureUri property returns, independent
        /// of the hash actually used for signing.
        /// </summary>
        public override string GetSignatureUri() {
            return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
        }

        public override string KeyExchangeName {
            get { return "RSA-PKCS1-KeyEx"; }
        }

        public override string SignatureUri {
            get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
        }

        //
        // IDisposable methods
        //

        ~RsaPkcs1Algorithm() {
            // Dispose(bool) has an empty body here, and ClearKeys is the member that drops key
            // material.
            Dispose(false);
        }

        protected override void Dispose(bool disposing) {
        }

        /// <summary>
        /// A single message shared by the DecryptPkcs1 format failures, so the exception text does
        /// not tell those cases apart.
        /// </summary>
        private static string invalidCipherTextMessage = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
    } // class RsaPkcs1Algorithm
}
