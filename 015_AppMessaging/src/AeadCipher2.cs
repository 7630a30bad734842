using System;
using System.Resources;
using System.Security.Cryptography;

namespace App.Messaging {
    /// <summary>
    /// This class provides a base for implementing symmetric encryption algorithms
    /// which use authentication tags like AES in GCM mode.
    /// </summary>
    internal abstract class AeadCipher2 : CipherAlgorithmBase {
        public const int FormatVersion = 2001;
        /// <summary>
        /// This field uniquely identifies the AES-GCM algorithm. A value of (0) 
        /// indicates the algorithm is AES-GCM.
        /// </summary>
        public const int AesGcmId = 0;
        /// <summary>
        /// This field uniquely identifies the ChaCha20-Poly1305 algorithm. A value of 
        /// (1) indicates the algorithm is ChaCha20-Poly1305.
        /// </summary>
        public const int ChaCha20Id = 1;
        /// <summary>
        /// This field uniquely identifies an invalid algorithm. A value of (2) 
        /// indicates the algorithm is invalid.
        /// </summary>
        public const int InvalidId = 2;

        /// <summary>
        /// The tag length starts at zero and changes only through SetTagLength, which accepts only
        /// listed lengths.
        /// </summary>
        private int tagLength;
        /// <summary>
        /// The nonce and associatedData fields start as empty arrays, so the codec factories get an
        /// empty array rather than null until a value is set.
        /// </summary>
        private byte[] nonce = new byte[0];

        /// <summary>
        /// The additional data to authenticate with the ciphertext.
        /// </summary>
        protected byte[] associatedData = new byte[0];

        /// <summary>
        /// The valid tag lengths, set by an inheriting class.
        /// </summary>
        protected KeySizes[] validTagLengths;

        /// <summary>
        /// This static field identifies the AES-GCM algorithm.
        /// </summary>
        public static string AesGcmName = "AES-GCM";
        /// <summary>
        /// This static field identifies the ChaCha20-Poly1305 algorithm.
        /// </summary>
        public static string ChaCha20Name = "CHACHA20-POLY1305";
        /// <summary>
        /// This static field represents the name of an unknown algorithm.
        /// </summary>
        public static string InvalidName = "Invalid";

        /// <summary>
        /// Creates the encrypting codec.
        /// </summary>
        /// <param name="key">The symmetric key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <param name="nonce">The nonce.</param>
        public abstract IBufferedCodec CreateEncryptor(byte[] key, byte[] iv, byte[] nonce);

        /// <summary>
        /// Creates the decrypting codec.
        /// </summary>
        /// <param name="key">The symmetric key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <param name="nonce">The nonce.</param>
        /// <param name="associatedData">The additional data to authenticate.</param>
        public abstract IBufferedCodec CreateDecryptor(byte[] key, byte[] iv, byte[] nonce, byte[] associatedData);

        /// <summary>
        /// Sets the nonce.
        /// </summary>
        public virtual void SetNonce(byte[] value) {
            // We should clone the nonce just in case the caller modifies an element
            nonce = (byte[]) value.Clone();
        }

        /// <summary>
        /// Returns the buffered bytes of the nonce.
        /// </summary>
        public virtual byte[] GetNonce() {
            // This returns the stored array itself. Changes the caller makes to it therefore alter
            // the nonce used by later codecs, whereas SetNonce keeps a private copy.
            return nonce;
        }

        /// <summary>
        /// Sets the additional data to authenticate with the message.
        /// </summary>
        public virtual void SetAssociatedData(byte[] value) {
            // The array is stored without copying, so later changes by the caller affect codecs
            // created afterwards.
            associatedData = value;
        }

        /// <summary>
        /// Returns the bytes of the additional authentication data.
        /// </summary>
        public virtual byte[] GetLegalBlockSizes() {
            return associatedData;
        }

        /// <summary>
        /// Returns the value of the authentication tag length.
        /// </summary>
        public virtual int GetTagLength() {
            return this.tagLength;
        }

        /// <summary>
        /// Sets the authentication tag length to the specified value.
        /// </summary>
        public virtual void SetTagLength(int value) {
            // The validTagLengths field must be assigned by the derived class before the first
            // call, because IsValidTagLength walks it directly.
            if (!IsValidTagLength(value)) {
                throw new CryptoException("Tag length is not valid.");
            }
            this.tagLength = value;
        }

        /// <summary>
        /// Sets the initialization vector.
        /// </summary>
        public override void SetIV(byte[] value) {
            // We should clone the value just in case the caller modifies an element
            iv = (byte[]) value.Clone();
        }

        /// <summary>
        /// Sets the initialization vector if its length in bits is valid.
        /// </summary>
        public virtual bool TrySetTag(byte[] value) {
            // The byte count is converted to bits before the check. For example, a 16-byte value
            // is checked as 128 bits. The base IsValidTagBits accepts every length.
            if (IsValidTagBits(value.Length * 8)) {
                // We should clone the value just in case the caller modifies an element
                iv = (byte[]) value.Clone();
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Creates the encrypting codec, generating a key first if none is set.
        /// </summary>
        public override IStreamCodec CreateEncryptor() {
            // Only encryption generates a key on demand. Decryption with no key set passes the
            // current null key on to the codec.
            if (key == null) {
                GenerateKey();
            }
            return this.CreateEncryptorFor(key, iv, nonce);
        }

        /// <summary>
        /// Creates the decrypting codec with the current key.
        /// </summary>
        public override IStreamCodec CreateDecryptor() {
            return CreateDecryptorFor(key, iv, nonce);
        }
        
        /// <summary>
        /// Creates the encrypting codec for the given key and initialization vector.
        /// </summary>
        public override IStreamCodec CreateEncryptor(byte[] key, byte[] iv) {
            // The stored nonce is used, so SetNonce must be called before this overload if a
            // specific nonce is needed.
            return CreateEncryptor(key, iv, nonce);
        }

        /// <summary>
        /// Creates the decrypting codec for the given key and initialization vector.
        /// </summary>
        public override IStreamCodec CreateDecryptor(byte[] key, byte[] iv) {
            // Both the stored nonce and the associated data set through SetAssociatedData are
            // passed on.
            return CreateDecryptor(key, iv, nonce, associatedData);
        }

        /// <summary>
        /// Creates the encrypting codec.
        /// </summary>
        /// <param name="key">The symmetric key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <param name="nonce">The nonce.</param>
        /// <returns>The output data stream.</returns>
        public IBufferedCodec CreateEncryptorFor(byte[] key, byte[] iv, byte[] nonce) {
            return CreateEncryptor(key, iv, nonce);
        }

        /// <summary>
        /// Creates the decrypting codec, authenticating the associated data.
        /// </summary>
        /// <param name="key">The symmetric key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <param name="nonce">The nonce.</param>
        /// <returns>The output data stream.</returns>
        public IBufferedCodec CreateDecryptorFor(byte[] key, byte[] iv, byte[] nonce) {
            // The associated data comes from the field, not from a parameter, so it must be set
            // before the decryptor is created.
            return CreateDecryptor(key, iv, nonce, associatedData);
        }

        /// <summary>
        /// Returns an instance of the AES-GCM cryptographic algorithm.
        /// </summary>
        /// <returns>An instance of an AES-GCM cryptographic algorithm.</returns>
        public static AeadCipher2 CreateAesGcm() {
            return CreateByName("AES-GCM");
        }

        /// <summary>
        /// Returns an instance of the cryptographic algorithm having the specified name.
        /// </summary>
        /// <param name="name">
        /// The name of the cryptographic algorithm.
        /// </param>
        public static AeadCipher2 CreateByName(string name) {
            // The name is upper-cased in GetAlgorithmId, so lookup ignores case. For example,
            // "aes-gcm" resolves to id 0.
            return CreateById(GetAlgorithmId(name));
        }

        /// <summary>
        /// Returns an instance of the cryptographic algorithm having the specified identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier assigned to the cryptographic algorithm to create.
        /// </param>
        public static AeadCipher2 CreateById(int id) {
            // The literals 0 and 1 equal AesGcmId and ChaCha20Id. InvalidId, or any other value,
            // throws.
            if (id == 0) {
                return new AesGcmEngine();
            }
            else if (id == 1) {
                return new AeadCipher();
            }
            else {
                throw new CryptoException("Cryptographic algorithmId " + id + " is not supported.");
            }
        }

        /// <summary>
        /// Checks that the tag length is included in the list of valid tag lengths.
        /// </summary>
        /// <returns>
        /// <code class="input">true</code> if the tag length is valid; 
        /// <code class="input">false</code> otherwise.
        /// </returns>
        private bool IsValidTagLength(int length) {
            for (int index = 0; index < validTagLengths.Length; index++) {
                KeySizes sizes = validTagLengths[index];
                // Each range is walked from minimum up to maximum in steps of step. For example, minimum = 96, maximum = 128
                // and step = 8 accept 96, 104, 112, 120 and 128.
                for (int size = sizes.minimum; size <= sizes.maximum; size += sizes.step) {
                    if (size == length) {
                        return true;
                    }
                    if (sizes.step == 0) {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks that the length in bits is valid.
        /// </summary>
        /// <returns>
        /// <code class="input">true</code> if the length is valid;
        /// <code class="input">false</code> otherwise.
        /// </returns>
        protected virtual bool IsValidTagBits(int bits) {
            return true;
        }

        /// <summary>
        /// Returns the named constant associated with the name of a symmetric algorithm.
        /// </summary>
        /// <param name="name">
        /// A string representing the name of the symmetric algorithm.
        /// </param>
        /// <returns>The named constant representing the name of the algorithm.</returns>
        public static int GetAlgorithmId(string name) {

            //  Convert to uppercase before processing
            name = name.ToUpper();
            if (AesGcmName.Equals(name)) {
                return AesGcmId;
            }
            else if (ChaCha20Name.Equals(name)) {
                return ChaCha20Id;
            }
            else {
                throw new CryptoException("Cryptographic algorithm " + name + " is not supported.");
            }
        }

        /// <summary>
        /// Returns the name of the symmetric algorithm having the specified algorithm identifier.
        /// </summary>
        /// <param name="id">
        /// The algorithm identifier.
        /// </param>
        public static string GetAlgorithmName(int id) {
            if (id == AesGcmId) {
                return AesGcmName;
            }
            else if (id == ChaCha20Id) {
                return ChaCha20Name;
            }
            // Unlike CreateById, an unknown id returns "Invalid" here instead of throwing, and
            // that includes InvalidId itself.
            return InvalidName;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        protected AeadCipher2() {
        }
    }
}
