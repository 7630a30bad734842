/*
 * Encrypts data for the algorithm named at BeginEncrypt, which must run first because it makes the
 * IV, builds the cipher and queues the IV at the head of the output. EncryptString feeds text in
 * pieces and FinishEncrypt flushes with the final flag. EncryptChunk base64-encodes cipher bytes
 * in whole 3-byte groups, so the pieces join into one base64 text; that text goes to the writer's
 * ForwardEvent or is kept in result. EncryptStream instead writes from one stream to another and
 * can put the IV first, which is what DecryptionTransform2.ProcessStream expects.
 */
namespace App.Messaging
{
    internal sealed class EncryptionTransform2 : CipherAlgorithmBase2
    {
        private XmlNamespaceWriter writer;
        private WrapTransform desCipher;
        private PlainTransform aesCipher;
        private KeySizeAttribute defaultCipher;
        /// <summary>
        /// Cipher bytes not yet base64-encoded; this buffer starts with the IV.
        /// </summary>
        private BinaryBuffer pending = new BinaryBuffer();
        private ByteBuffer2 traceText = new ByteBuffer2();
        private ByteBuffer2 result = new ByteBuffer2();
        public EncryptionTransform2() : base(null, new object())
        {
        }

        public void BeginEncrypt(XmlNamespaceWriter target, BinaryBuffer key, string algorithm)
        {
            ByteBuffer2 iv = new ByteBuffer2();
            this.writer = target;
            // AlgorithmUri is set before GenerateIv because IsPreserveWhitespace and GetTokenText
            // read it.
            base.AlgorithmUri.SetText(algorithm);
            this.GenerateIv(algorithm, iv);
            result.Reset();
            traceText.Reset();
            if (target != null)
            {
                base.SetTracer(target.GetTracer());
            }

            this.TraceDebug("Starting to encrypt data.");
            this.TraceDebug(this.FormatWithArg("Algorithm: {0}.", algorithm));
            if (IsPreserveWhitespace())
            {
                aesCipher = new PlainTransform(null, new object());
                // Key size defaults to 128 and is raised to 192 or 256 when the name contains that
                // AES name.
                int keySize = 128;
                if (this.BufferContains(base.AlgorithmUri.GetText(), XmlAlgorithmMapper.Aes192Name))
                {
                    keySize = 192;
                }

                if (this.BufferContains(base.AlgorithmUri.GetText(), Aes256Name))
                {
                    keySize = 256;
                }

                aesCipher.SetKeySizeOverride(keySize);
                aesCipher.SetKeyBytes(key.ToArray());
                aesCipher.SetIv(iv.GetBuffer());
                // GCM names also make the cipher include a 128-bit tag, in cipher mode 6, which
                // DecryptionTransform2 sets up to expect with the data.
                if (GetTokenText())
                {
                    aesCipher.SetAuthTagIncluded(true);
                    aesCipher.SetAuthTagLength(128);
                    aesCipher.SetCipherMode(6);
                }
            }
            else if (XmlAlgorithmMapper.MatchesPattern(base.AlgorithmUri.GetText(), DesName))
            {
                desCipher = new WrapTransform(null, new object());
                desCipher.SetKeyBytes(key.ToArray());
                desCipher.SetIv(iv.GetBuffer());
            }
            else
            {
                defaultCipher = new KeySizeAttribute(null, new object());
                defaultCipher.SetKeyBytes(key.ToArray());
                defaultCipher.SetIv(iv.GetBuffer());
            }

            // Queuing the IV before any cipher bytes makes it the first bytes of the base64
            // output, which is where DecryptionTransform2 reads it. The IV is only sent once some
            // cipher output arrives.
            pending.Append(iv.GetBuffer(), iv.CountBytes());
        }

        public void EncryptString(string text)
        {
            // Text becomes bytes at one Latin-1 char per byte, the inverse of what the decryptor
            // does with its output.
            EncryptChunk(StringUtil2.GetLatin1Bytes(text), false);
        }

        public void EncryptStream(ByteStream input, ByteStream output, bool writeIv)
        {
            if (IsPreserveWhitespace())
            {
                // With writeIv set, the IV goes ahead of the cipher bytes;
                // DecryptionTransform2.ProcessStream reads exactly that many bytes first.
                if (writeIv)
                {
                    output.WriteBytes(aesCipher.GetIv());
                }

                aesCipher.SetInputStream(input);
                aesCipher.SetOutputStream(output);
                aesCipher.EncryptFile();
            }
            else
            {
                if (XmlAlgorithmMapper.MatchesPattern(base.AlgorithmUri.GetText(), DesName))
                {
                    if (writeIv)
                    {
                        output.WriteBytes(desCipher.GetIv());
                    }

                    desCipher.SetInputStream(input);
                    desCipher.SetOutputStream(output);
                    desCipher.EncryptFile();
                }
                else
                {
                    if (writeIv)
                    {
                        output.WriteBytes(defaultCipher.GetIv());
                    }

                    defaultCipher.SetInputStream(input);
                    defaultCipher.SetOutputStream(output);
                    defaultCipher.EncryptFile();
                }
            }
        }

        public void FinishEncrypt()
        {
            // An empty final chunk makes the cipher emit what it still holds and flushes every
            // remaining pending byte.
            EncryptChunk(AuthenticatorSettings.EmptyBytes, true);
            this.TraceDebug("Encrypting finished.");
            TraceError(this.FormatWithArg("Encrypt result: {0}", traceText.GetText()));
            traceText.Reset();
        }

        public string GetNameText()
        {
            Base64Codec encoder = new Base64Codec(null, ((AuthenticatorSettings)this).a);
            encoder.SetFormat(1);
            encoder.SetEncoded(result.GetBuffer());
            encoder.DecodeEncoded();
            encoder.EncodePlain();
            result.Append(encoder.GetEncoded());
            return result.GetText();
        }

        private void EncryptChunk(byte[] data, bool final)
        {
            byte[] encrypted = null;
            if (IsPreserveWhitespace())
            {
                encrypted = aesCipher.EncryptBytes(data, final);
            }
            else if (XmlAlgorithmMapper.MatchesPattern(base.AlgorithmUri.GetText(), DesName))
            {
                encrypted = desCipher.EncryptBytes(data, final);
            }
            else
            {
                encrypted = defaultCipher.EncryptBytes(data, final);
            }

            if (encrypted.Length != 0)
            {
                pending.Append(encrypted);
                // Only whole 3-byte groups are encoded, so no padding appears mid-stream. For
                // example, 20 pending bytes give 18 bytes encoded into 24 chars, and 2 bytes are
                // kept for the next call.
                int length = pending.CountBytes() / 3 * 3;
                ByteBuffer2 encoded = new ByteBuffer2();
                BinaryBuffer block = new BinaryBuffer();
                // The final call encodes everything left, so padding can occur only at the very
                // end.
                if (final)
                {
                    length = pending.CountBytes();
                }

                block.Append(pending.ToArray(), length);
                encoded.SetText(StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(block.ToArray(), false)));
                // Advances pending past the encoded bytes so they are not sent twice.
                this.AdvanceCursorTo(pending, length);
                TraceResult(encoded.GetText());
                // Event type 0 carries the base64 text to the writer as text.
                if (this.writer != null)
                {
                    this.writer.ForwardEvent(0, encoded.GetText());
                }
                else
                {
                    result.AppendString(encoded.GetText());
                }
            }
        }

        private void TraceResult(string text)
        {
            if (GetTracer() != null && GetTracer().aY() == 3)
            {
                traceText.AppendString(text);
            }
        }

        private void GenerateIv(string algorithm, ByteBuffer2 iv)
        {
            int ivBits = 0;
            // IV size is chosen by later checks overriding earlier ones: 128 bits for AES, 64 for
            // DES or TripleDES, 96 for the GCM names, and 0 for anything else. AES GCM therefore
            // gives 96/8 = 12 bytes.
            if (IsPreserveWhitespace())
            {
                ivBits = 128;
            }

            if (XmlAlgorithmMapper.MatchesPattern(algorithm, DesName) || XmlAlgorithmMapper.MatchesPattern(algorithm, XmlAlgorithmMapper.TripleDesName))
            {
                ivBits = 64;
            }

            if (GetTokenText())
            {
                ivBits = 96;
            }

            ivBits /= 8;
            iv.Reset();
            // The byte count (16, 8 or 12) is passed to SignatureHelpers.AppendInt together with
            // the reset iv.
            SignatureHelpers.AppendInt(iv, ivBits);
        }
    }
}
