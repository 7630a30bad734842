/*
 * Configures a block-cipher algorithm whose factory methods pass the key, IV, associated data and
 * tag length to nested encryptor and decryptor transforms. Each transform expands the key once in
 * its constructor. On every final-block call it then restarts the engine state, absorbs the IV and
 * associated data, transforms the whole buffer in one pass and writes a tag. The encryptor keeps
 * its tag for GetOutput, while the decryptor recomputes the tag and compares it with the expected
 * one before returning any output. ResetState and ApplyIv swap per-message values without
 * expanding the key again.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
    internal class AesCipher3 : BlockCipher {
        public AesCipher3() {
            // Blocks are fixed at 128 bits, and keys may be 128 to 256 bits in steps of 8 bits,
            // such as 128, 136 or 256.
            LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(128, 256, 8)
            };
            LegalKeySizes = new KeySizes[]
            {
                new KeySizes(96, 128, 8)
            };
            KeySizeValue = 128;
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            // A CryptographicException from this call is swallowed, so construction still succeeds
            // with the defaults set above.
            try {
                SetKeyBits(96);
            } catch (CryptographicException) {
            }
        }

        public override void GenerateKey() {
            // The key length follows KeySizeValue, so the 128-bit default yields 16 random bytes.
            SetKeyBytes(CryptoHelpers.CreateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV() {
            // The IV is always 12 bytes, whatever the block or key size.
            SetIVBytes(CryptoHelpers.CreateRandomBytes(12));
        }

        public override ICryptoStreamTransform CreateEncryptorCore(byte[] key, byte[] iv, byte[] associatedData) {
            // GetKeyBits supplies the tag length in bits, and the encryptor writes a tag of that
            // value divided by 8 bytes, so 96 bits gives 12 bytes.
            return new AesCipher3.CbcEncryptor(key, iv, associatedData, GetKeyBits(), FeedbackSizeValue);
        }

        public override ICryptoStreamTransform CreateDecryptorCore(byte[] key, byte[] iv, byte[] associatedData, byte[] tag) {
            return new AesCipher3.CbcDecryptor(key, iv, associatedData, tag, GetKeyBits(), FeedbackSizeValue);
        }

        static AesCipher3() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class CbcEncryptor : BlockCipherTransform, ICryptoStreamTransform, ICryptoTransform, IDisposable {
            /// <summary>
            /// Holds the expanded key words and round count for the encryptor's lifetime, and after
            /// each final block also the tag bytes.
            /// </summary>
            private HashState state;

            private byte[] associatedData;

            /// <summary>
            /// Fields are first reset and then overwritten from the arguments: Scratch carries the
            /// IV and ScratchLength the tag length in bits. The key is expanded only here.
            /// </summary>
            internal CbcEncryptor(byte[] key, byte[] iv, byte[] associatedData, int tagBits, int feedbackSize) : base(iv, 16, 16, CipherMode.CBC, PaddingMode.None, feedbackSize) {
                state = new HashState();
                Scratch = null;
                this.associatedData = null;
                ScratchLength = 96;
                ReuseEnabled = true;
                MultiBlockEnabled = true;
                FinalBlockPending = true;
                state.workWords = new uint[64];
                Scratch = iv;
                this.associatedData = associatedData;
                ScratchLength = tagBits;
                state.rounds = AesCore.ExpandKey(key, state.workWords, new uint[64]);
            }

            /// <summary>
            /// Replaces only the per-message values and keeps the expanded key, so one encryptor
            /// can process several messages.
            /// </summary>
            public override void ResetState(byte[] iv, byte[] associatedData, int tagBits) {
                Scratch = iv;
                this.associatedData = associatedData;
                ScratchLength = tagBits;
            }

            protected override void EncryptBlock() {
                InputBuffer = EncryptBlocks(InputBuffer);
            }

            /// <summary>
            /// Every call restarts the engine and absorbs the IV and associated data again, so the
            /// result never depends on earlier messages. The output has the same length as the
            /// input because no padding is added.
            /// </summary>
            protected byte[] EncryptBlocks(byte[] input) {
                GcmEngine2.InitializeState(state);
                GcmEngine2.AbsorbData(state, Scratch);
                GcmEngine2.AbsorbAssociatedData(state, associatedData);
                byte[] output = new byte[input.Length];
                GcmEngine2.Transform(state, input, output, true);
                return output;
            }

            protected byte[] TransformCore(byte[] input, int offset, int count) {
                // Rejects a range that runs past the buffer, for example offset 10 with count 8 on
                // a 16-byte array.
                if (offset + count > input.Length) {
                    throw new Exception(DaemonDataSourceFactory.ResolveName(']', 6, 1485170722, typeof(MelmeTro.Formatters.indexof)));
                }
                byte[] block = new byte[count];
                ByteArrayBridge.CopyRange<Array, Array>(input, offset, block, 0, count, 306, 373);
                byte[] output = EncryptBlocks(block);
                // The tag is read from the state after the transform, so it covers the IV, the
                // associated data and this whole block.
                byte[] tag = new byte[ScratchLength / 8];
                GcmEngine2.WriteTag(state, tag);
                // Keeping the tag here is what GetOutput returns, and the next final block
                // overwrites it.
                state.workBytes = tag;
                return output;
            }

            public override byte[] TransformFinalBlock(byte[] input, int offset, int count) {
                return TransformCore(input, offset, count);
            }

            public byte[] GetOutput() {
                return state.workBytes;
            }

            public void SetInput(byte[] input) {
            }

            static CbcEncryptor() {
                QueryNormalizer2.RegisterResourceResolver();
            }
        }

        /// <summary>
        /// Mirrors the encryptor: parameters holds the IV and the expected tag, Pending holds the
        /// associated data and Offset holds the tag length in bits.
        /// </summary>
        internal sealed class CbcDecryptor : ModeTransformBase, ICryptoStreamTransform, ICryptoTransform, IDisposable {
            private CipherState3.Parameters parameters;

            internal CbcDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag, int tagBits, int feedbackSize) : base(iv, 16, 16, CipherMode.CBC, PaddingMode.None, feedbackSize) {
                Engine = new HashState();
                parameters.Iv = null;
                Pending = null;
                parameters.Tag = null;
                Offset = 96;
                ReuseEnabled = true;
                MultiBlockEnabled = true;
                FinalBlockPending = true;
                Engine.workWords = new uint[64];
                parameters.Iv = iv;
                Pending = associatedData;
                parameters.Tag = tag;
                Offset = tagBits;
                Engine.rounds = AesCore.ExpandKey(key, Engine.workWords, new uint[64]);
            }

            /// <summary>
            /// Like ResetState on the encryptor, this swaps the message values but keeps the
            /// expanded key.
            /// </summary>
            public override void ApplyIv(byte[] iv, byte[] associatedData, byte[] tag, int tagBits) {
                parameters.Iv = iv;
                Pending = associatedData;
                parameters.Tag = tag;
                Offset = tagBits;
            }

            protected override void ProcessBlock() {
                InputBuffer = DecryptBlocks(InputBuffer);
            }

            protected byte[] DecryptBlocks(byte[] input) {
                GcmEngine2.InitializeState(Engine);
                GcmEngine2.AbsorbData(Engine, parameters.Iv);
                GcmEngine2.AbsorbAssociatedData(Engine, Pending);
                byte[] output = new byte[input.Length];
                GcmEngine2.Transform(Engine, output, input, false);
                return output;
            }

            protected byte[] DecryptCore(byte[] input, int offset, int count) {
                if (offset + count > input.Length) {
                    throw new Exception(DaemonDataSourceFactory.ResolveName('Ã', 6, 1485170722, typeof(ParseFailureExecutor)));
                }
                // Both tag checks run before any decryption work. An expected tag must exist, and
                // its byte length must equal Offset / 8, so a 96-bit setting needs exactly 12
                // bytes.
                if (parameters.Tag.Length <= 0) {
                    throw new AppException(StringResolver.DecodeString(7L, null, 994140019, 7));
                }
                string message = MelmeTro.core.MIMEPart.ResolveText(null, 2, 'ô', 278921228) as string;
                if (Offset / 8 != parameters.Tag.Length) {
                    throw new AppException(2001, message);
                }
                byte[] block = new byte[count];
                ByteArrayBridge.CopyRange<Array, Array>(input, offset, block, 0, count, 626, 565);
                byte[] output = DecryptBlocks(block);
                byte[] tag = new byte[parameters.Tag.Length];
                // Recomputes the tag over the same IV, associated data and input so it can be
                // compared with the expected one.
                GcmEngine2.WriteTag(Engine, tag);
                // Every byte of the computed tag is compared with the expected one before any
                // mismatch throws, so the caller never receives the output of tampered input.
                if (!NCryptKeyStore.MacMatchesAt(parameters.Tag, tag, 0)) {
                    throw new AppException(2001, message);
                }
                return output;
            }

            public override byte[] TransformFinalBlock(byte[] input, int offset, int count) {
                return DecryptCore(input, offset, count);
            }

            public byte[] GetOutput() {
                // Returns the expected tag, which is the value set through the constructor,
                // ApplyIv or SetInput.
                return parameters.Tag;
            }

            public void SetInput(byte[] input) {
                // Lets a caller supply the expected tag after construction, so it only has to be
                // set before TransformFinalBlock.
                parameters.Tag = input;
            }

            static CbcDecryptor() {
                QueryNormalizer2.RegisterResourceResolver();
            }

            internal static void PrepareStream<T0>(T0 stream, long position, int key1, char key2) where T0 : System.IO.Stream
            {
                // This assignment needs a seekable stream, because setting Position on a stream
                // that cannot seek throws NotSupportedException.
                stream.Position = position;
            }
        }
    }
}
