/*
 * Implements AES-GCM on top of GcmCore's static routines. The algorithm object sets the allowed
 * block, key and tag sizes and creates one encryptor or decryptor per key. Each transform owns a
 * DigestState holding the expanded AES key. On its first block a transform runs Initialize, feeds
 * iv to ProcessAad and nonce to ProcessData, and then uses Transform. ProcessBlock treats its
 * input as one whole message and then calls FinalizeTag, which resets the state to phase 0 so the
 * next message starts over.
 */
using System;

namespace App.Messaging
{
    internal class AesGcmAlgorithm : AeadAlgorithm
    {
        public AesGcmAlgorithm()
        {
            // All sizes are in bits: one 128-bit block, keys from 128 to 256 in steps of 8, and
            // tags from 96 to 128 in steps of 8.
            legalBlockSizes = new KeySizeRange[]
            {
                new KeySizeRange(128, 128, 0)
            };
            legalKeySizes = new KeySizeRange[]
            {
                new KeySizeRange(128, 256, 8)
            };
            this.validTagLengths = new KeySizeRange[]
            {
                new KeySizeRange(96, 128, 8)
            };
            keySize = 128;
            blockSize = 128;
            feedbackSize = 128;
            try
            {
                // 96 lies inside the tag range set just above, so the default tag is 12 bytes.
                this.SetTagLength(96);
            }
            catch (CipherException)
            {
            }
        }

        public override void GenerateKey()
        {
            // With the default keySize of 128 this draws 16 random bytes.
            this.SetKey(CryptoHelper.GenerateRandomBytes(keySize / 8));
            return;
        }

        public override void GenerateIV()
        {
            // Twelve bytes is the one IV length that GcmCore.ProcessData turns straight into the
            // initial counter (the IV followed by 0, 0, 0, 1). Any other length is hashed first.
            this.SetIV(CryptoHelper.GenerateRandomBytes(12));
            return;
        }

        public override IBlockTransform CreateEncryptor(byte[] key, byte[] iv, byte[] nonce)
        {
            // The tag length is read once here, so a later SetTagLength does not change an
            // encryptor that already exists.
            return new AesGcmAlgorithm.AeadEncryptor(key, iv, nonce, this.GetTagLength());
        }

        public override IBlockTransform CreateDecryptor(byte[] key, byte[] iv, byte[] nonce, byte[] tag)
        {
            return new AesGcmAlgorithm.AeadDecryptor(key, iv, nonce, tag);
        }

        // Inner Types
        internal sealed class AeadEncryptor : StreamTransformBase, IBlockTransform, IBlockCodec, System.IDisposable
        {
            // Constructors
            internal AeadEncryptor(byte[] key, byte[] iv, byte[] nonce, int tagLength) : base(iv, 16, 16, ReportKind.Summary, ResultState.Pending)
            {
                this.ReuseAllowed = true;
                this.MultiBlockAllowed = true;
                this.SingleBlockMode = true;
                // Schedule32 receives the expanded key. Round receives ExpandKey's return value,
                // and GcmCore passes both to every AES block call.
                this.gcmState.Schedule32 = new uint[64];
                this.iv = iv;
                this.nonce = nonce;
                this.tagLength = tagLength;
                this.gcmState.Round = AesAlgorithm2.ExpandKey(key, this.gcmState.Schedule32, new uint[64]);
            }

            // Methods
            public void SetParameters(byte[] iv, byte[] nonce, int tagLength)
            {
                // The new values take effect only when the next message starts, because
                // EncryptBlock reads them only while the phase is not 2.
                this.iv = iv;
                this.nonce = nonce;
                this.tagLength = tagLength;
            }


            // Inherited Methods
            protected override void ProcessKeystream()
            {
                // Nothing is finalized here, so successive work blocks keep the state at phase 2
                // and continue one message without a tag.
                this.WorkBlock = this.EncryptBlock(this.WorkBlock);
            }

            protected byte[] EncryptBlock(byte[] data)
            {
                // A phase other than 2 means no message is in progress, so a fresh one is started.
                if (this.gcmState.BufferLength != 2)
                {
                    GcmCore.Initialize(this.gcmState);
                    // ProcessAad throws unless the phase is 0, so the iv must go in before
                    // ProcessData. ProcessData derives the counter from it and then hashes nonce
                    // as associated data.
                    GcmCore.ProcessAad(this.gcmState, this.iv);
                    GcmCore.ProcessData(this.gcmState, this.nonce);
                }
                byte[] output = new byte[data.Length];
                // Transform takes plaintext first and ciphertext second, so data is read and
                // output is written.
                GcmCore.Transform(this.gcmState, data, output, true);
                return output;
            }

            protected byte[] EncryptAndTag(byte[] buffer, int offset, int count)
            {
                if (offset + count > buffer.Length)
                {
                    throw new System.Exception("Offset and length combination goes beyond bounds of array.");
                }
                byte[] block;
                block = new byte[count];
                ArrayUtil.Copy(buffer, offset, block, 0, count);
                byte[] result = this.EncryptBlock(block);
                // The bit length becomes bytes: 96 gives a 12-byte tag and 128 gives 16.
                byte[] tag = new byte[this.tagLength / 8];
                GcmCore.FinalizeTag(this.gcmState, tag);
                // Initialize cleared Padding when EncryptBlock started this message, so after
                // ProcessBlock it holds exactly this message's tag for ReadBlock.
                this.gcmState.Padding = tag;
                return result;
            }

            public override byte[] ProcessBlock(byte[] buffer, int offset, int count)
            {
                return this.EncryptAndTag(buffer, offset, count);
            }

            public byte[] ReadBlock()
            {
                return this.gcmState.Padding;
            }

            public void WriteBlock(byte[] block)
            {
            }

            // Fields
            private DigestState gcmState = new DigestState();
            private byte[] iv;
            private byte[] nonce;
            /// <summary>
            /// The default is replaced by the constructor argument.
            /// </summary>
            private int tagLength = 96;
        }

        // Inner Types
        internal sealed class AeadDecryptor : BlockTransformBase, IBlockTransform, IBlockCodec, System.IDisposable
        {
            // Constructors
            internal AeadDecryptor(byte[] key, byte[] iv, byte[] nonce, byte[] tag) : base(iv, 16, 16, ReportKind.Summary, ResultState.Pending)
            {
                this.ReuseAllowed = true;
                this.MultiBlockAllowed = true;
                this.SingleBlockMode = true;
                this.gcmState.Schedule32 = new uint[64];
                this.iv = iv;
                this.nonce = nonce;
                this.tag = tag;
                this.gcmState.Round = AesAlgorithm2.ExpandKey(key, this.gcmState.Schedule32, new uint[64]);
            }

            // Methods
            public void SetParameters(byte[] iv, byte[] nonce, byte[] tag)
            {
                this.iv = iv;
                this.nonce = nonce;
                this.tag = tag;
            }


            // Inherited Methods
            protected override void ProcessBlockCipher()
            {
                // Decrypts a work block without checking the tag; only ProcessBlock verifies.
                this.WorkBlock = this.DecryptBlock(this.WorkBlock);
            }

            protected byte[] DecryptBlock(byte[] data)
            {
                if (this.gcmState.BufferLength != 2)
                {
                    GcmCore.Initialize(this.gcmState);
                    GcmCore.ProcessAad(this.gcmState, this.iv);
                    GcmCore.ProcessData(this.gcmState, this.nonce);
                }
                byte[] output = new byte[data.Length];
                // The arguments are swapped relative to the encryptor: output receives plaintext
                // and data is the ciphertext that GcmCore hashes.
                GcmCore.Transform(this.gcmState, output, data, false);
                return output;
            }

            protected byte[] DecryptAndVerify(byte[] buffer, int offset, int count)
            {
                if (offset + count > buffer.Length)
                {
                    throw new System.Exception("Offset and length combination goes beyond bounds of array.");
                }
                // A missing tag is reported differently from a wrong one; only short or mismatched
                // tags carry code 2001.
                if (this.tag.Length == 0)
                {
                    throw new MailException("Tag must be specified.");
                }
                // Tags shorter than the 96-bit minimum are not accepted.
                if (this.tag.Length < 96 / 8)
                {
                    throw new MailException(2001, "Failed to decrypt: invalid cipher/tag.");
                }
                byte[] result;
                byte[] block = new byte[count];
                ArrayUtil.Copy(buffer, offset, block, 0, count);
                result = this.DecryptBlock(block);
                // The computed tag has the same length as the expected one. A 12-byte tag is
                // compared against the first 12 of the 16 bytes FinalizeTag can produce.
                byte[] computedTag = new byte[this.tag.Length];
                GcmCore.FinalizeTag(this.gcmState, computedTag);
                // The decrypted bytes are returned only when every tag byte matches; otherwise
                // they are dropped with the exception.
                for (int i = 0; i < this.tag.Length; i++)
                {
                    if (computedTag[i] != this.tag[i])
                    {
                        throw new MailException(2001, "Failed to decrypt: invalid cipher/tag.");
                    }
                }
                return result;
            }

            public override byte[] ProcessBlock(byte[] buffer, int offset, int count)
            {
                return this.DecryptAndVerify(buffer, offset, count);
            }

            public byte[] ReadBlock()
            {
                return this.tag;
            }

            public void WriteBlock(byte[] block)
            {
                // The new tag is checked by the next ProcessBlock call.
                this.tag = block;
            }

            // Fields
            private DigestState gcmState = new DigestState();
            private byte[] iv;
            private byte[] nonce;
            private byte[] tag;
        }
    }
}
