/*
 * Provides authenticated AES encryption in the GCM style. The algorithm object sets the legal
 * sizes and makes random keys and nonces, and it builds encryptor and decryptor transforms that
 * expand the key once, in their constructors. Each segment goes through GcmEngine in a fixed
 * order: setup with the IV and associated data, then the payload, then the tag. The encryptor
 * leaves its tag in the state, where GetOutputBlock reads it after TransformFinalBlock. The
 * decryptor computes a tag and compares it with an expected one, throwing instead of returning
 * plaintext on a mismatch.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
namespace DataAccess
{
    internal class AesCipher : SymmetricAlgorithmBase
    {
        /// <summary>
        /// Each TransformFinalBlock call encrypts one whole segment and stores its tag in
        /// State.Residue, so callers must read that tag before the next segment replaces it.
        /// </summary>
        internal sealed class AesEncryptor : CipherModeTransform, ICryptoBlockTransform, ICryptoTransform, IDisposable
        {
            internal sealed class CipherState
            {
                internal long Position;
                internal bool IsFinal;
            }
            private byte[] iv;
            private byte[] associatedData;
            private int tagBits;
            static AesEncryptor()
            {
                QueryNormalizer2.RegisterResourceResolver();
            }
            internal AesEncryptor(byte[] a, byte[] b, byte[] c, int d) : base(b, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                this.State = new StreamEncoderState();
                this.iv = null;
                this.associatedData = null;
                // This 96 is only a default; the tag length passed in as d replaces it before the
                // constructor returns.
                this.tagBits = 96;
                this.IsReusable = true;
                this.AllowsMultipleBlocks = true;
                this.IsPrimed = true;
                // The key is expanded into 64 round-key words only here, and ExpandKey's return
                // value is kept as the round count; Reinitialize therefore changes the per-message
                // inputs while keeping this key schedule.
                this.State.RoundKeys = new uint[64];
                this.iv = b;
                this.associatedData = c;
                this.tagBits = d;
                this.State.Round = RijndaelCipher.ExpandKey(a, this.State.RoundKeys, new uint[64]);
            }
            /// <summary>
            /// The new IV, associated data and tag length are first used at the next EncryptBlocks
            /// call that runs engine setup.
            /// </summary>
            public void Reinitialize(byte[] a, byte[] b, int c)
            {
                this.iv = a;
                this.associatedData = b;
                this.tagBits = c;
            }
            protected override void ProcessBlock()
            {
                this.ChainBlock = this.EncryptBlocks(this.ChainBlock);
            }
            protected byte[] EncryptBlocks(byte[] a)
            {
                // Unless Position is 2, each call resets the engine and absorbs the IV and then
                // the associated data before the payload is transformed.
                if (this.State.Position != 2)
                {
                    GcmEngine.Initialize(this.State);
                    GcmEngine.UpdateTag(this.State, this.iv);
                    GcmEngine.EncryptBlocks(this.State, this.associatedData);
                }
                byte[] result = new byte[a.Length];
                // The true flag selects encryption; the output has the same length as the input,
                // so no padding is added.
                GcmEngine.TransformBlocks(this.State, a, result, true);
                return result;
            }
            protected byte[] EncryptSegment(byte[] a, int b, int c)
            {
                // The requested range must fit inside a: with a 32-byte array, an offset of 20 and
                // a count of 16 give 36, which is more than 32, so it throws.
                if (b + c > a.Length)
                {
                    throw new Exception(DaemonDataSourceFactory.ResolveName('6', 1, 1485170725, typeof(MelmeTro.core.MemoryTable)));
                }
                byte[] input = new byte[c];
                TimeHelper.CopyBlock(a, b, input, 0, c);
                byte[] result = this.EncryptBlocks(input);
                // The tag length is tagBits / 8, so 96 bits give 12 bytes and 128 give 16; the tag
                // is computed only after the payload has passed through the engine.
                byte[] tag = new byte[this.tagBits / 8];
                GcmEngine.ComputeTag(this.State, tag);
                this.State.Residue = tag;
                return result;
            }
            public override byte[] TransformFinalBlock(byte[] a, int b, int c)
            {
                object obj = this.EncryptSegment(a, b, c);
                byte[] result = obj as byte[];
                return result;
            }
            public byte[] GetOutputBlock()
            {
                return this.State.Residue;
            }
            public void SetInitVector(byte[] a)
            {
            }
            /// <summary>
            /// Converts only when d XOR c equals 81, for example c = 1 and d = 80; any other pair
            /// returns null.
            /// </summary>
            internal static Array ToTypedArray<T0, T1>(T1 a, T0 b, int c, short d) where T0 : Type where T1 : ArrayList
            {
                if ((d ^ c) - 81 == 0)
                {
                    return a.ToArray(b);
                }
                return null;
            }
        }
        /// <summary>
        /// Works like the encryptor but checks the tag instead of producing it, using an expected
        /// tag supplied through the constructor, Reinitialize or SetInitVector.
        /// </summary>
        internal sealed class AesDecryptor : BlockModeTransform, ICryptoBlockTransform, ICryptoTransform, IDisposable
        {
            private byte[] associatedData;
            private MelmeTro.core.XmlStreamIndexed.GcmTag expectedTag;
            static AesDecryptor()
            {
                QueryNormalizer2.RegisterResourceResolver();
            }
            internal AesDecryptor(byte[] a, byte[] b, byte[] c, byte[] d) : base(b, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                this.Workspace = new StreamEncoderState();
                this.Iv2 = null;
                this.associatedData = null;
                this.expectedTag.Tag = (byte[])null;
                this.IsReusable = true;
                this.AllowsMultipleBlocks = true;
                this.IsPrimed = true;
                this.Workspace.RoundKeys = new uint[64];
                this.Iv2 = b;
                this.associatedData = c;
                this.expectedTag.Tag = d;
                this.Workspace.Round = RijndaelCipher.ExpandKey(a, this.Workspace.RoundKeys, new uint[64]);
            }
            public void Reinitialize(byte[] a, byte[] b, byte[] c)
            {
                this.Iv2 = a;
                this.associatedData = b;
                this.expectedTag.Tag = c;
            }
            protected override void ProcessBlock()
            {
                this.ChainBlock = this.DecryptBlocks(this.ChainBlock);
            }
            protected byte[] DecryptBlocks(byte[] a)
            {
                // The setup rule is the same as for encryption: the IV and then the associated
                // data are absorbed unless Position is 2, so both sides must use the same values
                // for the tags to agree.
                if (this.Workspace.Position != 2)
                {
                    GcmEngine.Initialize(this.Workspace);
                    GcmEngine.UpdateTag(this.Workspace, this.Iv2);
                    GcmEngine.EncryptBlocks(this.Workspace, this.associatedData);
                }
                byte[] result = new byte[a.Length];
                GcmEngine.TransformBlocks(this.Workspace, result, a, false);
                return result;
            }
            protected byte[] DecryptSegment(byte[] a, int b, int c)
            {
                if (b + c > a.Length)
                {
                    throw new Exception(DaemonDataSourceFactory.ResolveName('`', 6, 1485170722, typeof(execmodel.Statement<>)));
                }
                // An expected tag outside the legal 96 to 128 bits (12 to 16 bytes) is refused, so
                // decryption cannot finish without a tag of legal size to compare against.
                if (this.expectedTag.Tag.Length < 12 || this.expectedTag.Tag.Length > 16)
                {
                    throw new ProtocolException(StringResolver.DecodeString(7L, null, 994140023, 3));
                }
                byte[] input = new byte[c];
                TimeHelper.CopyBlock(a, b, input, 0, c);
                byte[] result = this.DecryptBlocks(input);
                // The computed tag is sized to match the expected one, so a 12-byte expected tag
                // is compared with a 12-byte computed tag.
                byte[] tag = new byte[this.expectedTag.Tag.Length];
                GcmEngine.ComputeTag(this.Workspace, tag);
                // All bytes are compared before it throws on any difference, so no plaintext is
                // returned from a segment whose tag fails.
                if (!NCryptKeyStore.MacMatchesAt(this.expectedTag.Tag, tag, 0))
                {
                    throw new ProtocolException(2001, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ÿ', 278921224));
                }
                return result;
            }
            public override byte[] TransformFinalBlock(byte[] a, int b, int c)
            {
                object obj = this.DecryptSegment(a, b, c);
                return obj as byte[];
            }
            public byte[] GetOutputBlock()
            {
                // Returns the expected tag that was supplied, not one computed from the data.
                return this.expectedTag.Tag;
            }
            public void SetInitVector(byte[] a)
            {
                // Replaces the tag that the next DecryptSegment call compares against.
                this.expectedTag.Tag = a;
            }
        }
        static AesCipher()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// The block size is fixed at 128 bits, and keys may be 128 to 256 bits in 8-bit steps. The
        /// separate LegalKeySizes table, 96 to 128 in steps of 8 (96, 104, 112, 120, 128), is the
        /// one ValidateKeySize checks.
        /// </summary>
        public AesCipher()
        {
            KeySizes[] obj = new KeySizes[1];
            obj[0] = new KeySizes(128, 128, 0);
            this.LegalBlockSizesValue = (KeySizes[])obj;
            obj = new KeySizes[1];
            obj[0] = new KeySizes(128, 256, 8);
            this.LegalKeySizesValue = (KeySizes[])obj;
            obj = new KeySizes[1];
            obj[0] = new KeySizes(96, 128, 8);
            this.LegalKeySizes = (KeySizes[])obj;
            this.KeySizeValue = 128;
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            // ValidateKeySize(96) stores 96 as the size that GetStateSize later gives each
            // encryptor as its tag length. A CryptographicException is swallowed, which leaves the
            // stored size unchanged.
            try
            {
                this.ValidateKeySize(96);
            }
            catch (CryptographicException)
            {
            }
        }
        public override void GenerateKey()
        {
            // With the default 128-bit key size this draws 16 random bytes.
            this.ApplyKeyBytes(CryptoHelper.CreateRandomBytes(this.KeySizeValue / 8));
        }
        public override void GenerateIV()
        {
            // The nonce is 12 bytes, which is 96 bits.
            this.ApplyIvBytes(CryptoHelper.CreateRandomBytes(12));
        }
        public override ICryptoBlockTransform CreateEncryptorCore(byte[] a, byte[] b, byte[] c)
        {
            // The tag length comes from GetStateSize, which is the size ValidateKeySize last
            // accepted; c is the associated data.
            object obj = new AesCipher.AesEncryptor(a, b, c, this.GetStateSize());
            return obj as ICryptoBlockTransform;
        }
        public override ICryptoBlockTransform CreateDecryptorCore(byte[] a, byte[] b, byte[] c, byte[] d)
        {
            object obj = new AesCipher.AesDecryptor(a, b, c, d);
            return (ICryptoBlockTransform)obj;
        }
    }
}
