/*
 * Defines the shared base for authenticated ciphers. It stores a nonce, an expected tag held in
 * key2, and a tag length in bits. It passes these to the two abstract factory methods that
 * subclasses implement. The inherited two-argument creators and the default creators all end in
 * CreateEncryptor(key, iv, nonce) or CreateDecryptor(key, iv, nonce, tag), and every decryptor
 * receives key2 as its tag. Static helpers map algorithm names to numeric ids and back, and build
 * an instance from either.
 */
using System;

namespace App.Messaging
{
    internal abstract class AeadAlgorithm : SymmetricCipherBase
    {
        /// <summary>
        /// This is the same number the AES-GCM decryptor puts in its MailException when a tag is
        /// too short or does not match.
        /// </summary>
        public const int IntegrityErrorCode = 2001;

        public const int AesGcmAlgorithmId = 0;

        public const int ChaCha20Poly1305AlgorithmId = 1;

        /// <summary>
        /// CreateById throws for this id and for any other id except 0 and 1.
        /// </summary>
        public const int InvalidAlgorithmId = 2;

        public const string AesGcmName = "AES-GCM";

        public const string ChaCha20Poly1305Name = "CHACHA20-POLY1305";

        public const string InvalidName = "Invalid";

        /// <summary>
        /// Measured in bits, as checked by IsValidTagLength.
        /// </summary>
        private int tagLength;

        protected KeySizeRange[] validTagLengths;

        /// <summary>
        /// Holds the expected authentication tag handed to every decryptor. It starts as an empty
        /// array, which the AES-GCM decryptor rejects with "Tag must be specified."
        /// </summary>
        protected byte[] key2 = new byte[0];

        private byte[] nonce = new byte[0];

        public abstract IBlockTransform CreateEncryptor(byte[] key, byte[] iv, byte[] nonce);

        public abstract IBlockTransform CreateDecryptor(byte[] key, byte[] iv, byte[] nonce, byte[] tag);

        // Methods
        public virtual void SetNonce(byte[] nonce)
        {
            // The clone keeps later changes to the caller's array out of encryptors created
            // afterwards.
            this.nonce = (byte[])nonce.Clone();
        }

        public virtual byte[] GetNonce()
        {
            // Returns the stored array itself, not a copy.
            return this.nonce;
        }

        public virtual void SetKey2(byte[] value)
        {
            // The array is stored before the length check below runs. A value the check rejects
            // therefore stays in key2 even though the call throws.
            this.key2 = value;
            // The tag length follows the tag size, e.g. a 16-byte key2 gives 128 bits, which
            // AES-GCM accepts, while 10 bytes gives 80 bits and throws.
            this.SetTagLength(this.key2.Length * 8);
        }

        public virtual byte[] GetKey2()
        {
            return this.key2;
        }

        public virtual int GetTagLength()
        {
            return this.tagLength;
        }

        public virtual void SetTagLength(int length)
        {
            // validTagLengths must already be filled, so a subclass constructor sets it before its
            // first SetTagLength call.
            if (!this.IsValidTagLength(length))
            {
                throw new CipherException("Tag length is not valid.");
            }
            this.tagLength = length;
        }

        public override void SetIV(byte[] iv)
        {
            this.iv = (byte[])iv.Clone();
        }

        public override IBlockCodec CreateEncryptorWithDefaults()
        {
            if (this.key == null)
            {
                // A key is generated only when none is set. The iv and nonce are used as stored,
                // even when they are still empty.
                this.GenerateKey();
            }
            return this.CreateEncryptorFor(this.key, this.iv, this.nonce);
        }

        public override IBlockCodec CreateDecryptorUnchecked()
        {
            // Unlike the encrypting counterpart, this generates no key, and it uses key2 as the
            // expected tag.
            return this.CreateDecryptorFor(this.key, this.iv, this.nonce);
        }

        public override IBlockCodec CreateEncryptor(byte[] key, byte[] iv)
        {
            return this.CreateEncryptor(key, iv, this.nonce);
        }

        public override IBlockCodec CreateDecryptor(byte[] key, byte[] iv)
        {
            return this.CreateDecryptor(key, iv, this.nonce, this.key2);
        }

        public IBlockTransform CreateEncryptorFor(byte[] key, byte[] iv, byte[] nonce)
        {
            return this.CreateEncryptor(key, iv, nonce);
        }

        public IBlockTransform CreateDecryptorFor(byte[] key, byte[] iv, byte[] nonce)
        {
            return this.CreateDecryptor(key, iv, nonce, this.key2);
        }

        public static AeadAlgorithm CreateAesGcm()
        {
            // The name resolves to id 0, so the instance returned is a GcmCore.
            return AeadAlgorithm.CreateByName("AES-GCM");
        }

        public static AeadAlgorithm CreateByName(string name)
        {
            return AeadAlgorithm.CreateById(AeadAlgorithm.GetAlgorithmId(name));
        }

        public static AeadAlgorithm CreateById(int algorithmId)
        {
            // Only ids 0 and 1 build an instance; 2 (InvalidAlgorithmId) and every other value
            // throw.
            if (algorithmId == 0)
            {
                return new GcmCore();
            }
            if (algorithmId == 1)
            {
                return new AeadHelper();
            }
            throw new CipherException("Cryptographic algorithmId " + algorithmId + " is not supported.");
        }

        /// <summary>
        /// Walks each range in its step size; e.g. 96 to 128 by 8 accepts 96, 104, 112, 120, 128. A
        /// step of 0 checks only the minimum.
        /// </summary>
        private bool IsValidTagLength(int length)
        {
            for (int i = 0; i < this.validTagLengths.Length; i++)
            {
                KeySizeRange range = this.validTagLengths[i];
                // The loop runs only while size is at most MaxSize, so a range whose MinSize
                // exceeds MaxSize accepts nothing.
                for (int size = range.MinSize; size <= range.MaxSize; size += range.SkipSize)
                {
                    if (size == length)
                    {
                        return true;
                    }
                    if (range.SkipSize == 0)
                    {
                        break;
                    }
                }
            }
            return false;
        }

        public static int GetAlgorithmId(string name)
        {
            // Uppercasing first lets "aes-gcm" or "ChaCha20-Poly1305" match the stored names.
            name = name.ToUpper();
            if (AeadAlgorithm.AesGcmName.Equals(name))
            {
                return AeadAlgorithm.AesGcmAlgorithmId;
            }
            if (AeadAlgorithm.ChaCha20Poly1305Name.Equals(name))
            {
                return AeadAlgorithm.ChaCha20Poly1305AlgorithmId;
            }
            throw new CipherException("Cryptographic algorithm " + name + " is not supported.");
        }

        /// <summary>
        /// Unlike GetAlgorithmId, this returns InvalidName for an unknown value instead of
        /// throwing.
        /// </summary>
        public static string GetAlgorithmName(int algorithmId)
        {
            if (algorithmId == AeadAlgorithm.AesGcmAlgorithmId)
            {
                return AeadAlgorithm.AesGcmName;
            }
            if (algorithmId == AeadAlgorithm.ChaCha20Poly1305AlgorithmId)
            {
                return AeadAlgorithm.ChaCha20Poly1305Name;
            }
            return AeadAlgorithm.InvalidName;
        }
    }
}
