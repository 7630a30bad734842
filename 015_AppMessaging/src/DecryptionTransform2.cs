/*
 * Decrypts one run of cipher bytes whose first bytes are the IV, for the algorithm named at
 * BeginDecrypt. BeginDecrypt must run first, because it builds the cipher and sets the IV length.
 * Base64 text can arrive in pieces through FeedBase64: ProcessPending first gathers the IV across
 * calls, then decrypts each later piece, and GetNameText flushes with the final flag. Plain text
 * goes to the attached writer's ForwardEvent, or into result for GetResult when there is no
 * writer. ProcessStream is a separate path that reads the IV and decrypts straight from one stream
 * to another.
 */
namespace App.Messaging
{
    internal sealed class DecryptionTransform2 : CipherAlgorithmBase2
    {
        /// <summary>
        /// These are the states of ProcessPending: it first gathers IV bytes into ivBuffer, then
        /// passes every further byte to the cipher.
        /// </summary>
        private const int StateReadingIv = 0;
        private const int StateDecrypting = 1;
        private XmlNamespaceWriter writer;
        private WrapTransform desCipher;
        private PlainTransform aesCipher;
        private KeySizeAttribute defaultCipher;
        /// <summary>
        /// Number of IV bytes at the head of the cipher data: 16 for AES, 12 for the AES GCM names,
        /// and 8 otherwise.
        /// </summary>
        private int ivLength;
        private int state;
        private BinaryBuffer pending = new BinaryBuffer();
        private BinaryBuffer ivBuffer = new BinaryBuffer();
        private ByteBuffer2 traceText = new ByteBuffer2();
        private ByteBuffer2 result = new ByteBuffer2();
        public DecryptionTransform2() : base(null, new object())
        {
        }

        public void BeginDecrypt(XmlNamespaceWriter target, BinaryBuffer key, string algorithm)
        {
            writer = target;
            this.result.Reset();
            if (target != null)
            {
                SetTracer(target.GetTracer());
            }

            AlgorithmUri.SetText(algorithm);
            ivBuffer.Reset();
            traceText.Reset();
            this.TraceDebug("Starting to decrypt data.");
            this.TraceDebug(this.FormatWithArg("Algorithm: {0}.", algorithm));
            // Each BeginDecrypt restarts IV gathering, so one transform can be reused for the next
            // EncryptedData.
            state = StateReadingIv;
            if (IsPreserveWhitespace())
            {
                aesCipher = new PlainTransform(null, new object());
                // Key size defaults to 128 and is raised when the name contains the 192 or 256 AES
                // name; an Aes256Name match gives 256.
                int keySize = 128;
                if (this.BufferContains(AlgorithmUri.GetText(), XmlAlgorithmMapper.Aes192Name))
                {
                    keySize = 192;
                }

                if (this.BufferContains(AlgorithmUri.GetText(), Aes256Name))
                {
                    keySize = 256;
                }

                aesCipher.SetKeySizeOverride(keySize);
                aesCipher.SetKeyBytes(key.ToArray());
                ivLength = 16;
                // GCM names shorten the IV to 12 bytes and make the cipher expect a 128-bit tag
                // included with the data, in cipher mode 6.
                if (GetTokenText())
                {
                    ivLength = 12;
                    aesCipher.SetAuthTagIncluded(true);
                    aesCipher.SetAuthTagLength(128);
                    aesCipher.SetCipherMode(6);
                }
            }
            else
            {
                if (XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), DesName))
                {
                    this.desCipher = new WrapTransform(null, new object());
                    this.desCipher.SetKeyBytes(key.ToArray());
                    ivLength = 8;
                }
                else
                {
                    this.defaultCipher = new KeySizeAttribute(null, new object());
                    this.defaultCipher.SetKeyBytes(key.ToArray());
                    ivLength = 8;
                }
            }
        }

        public void FeedBase64(string data)
        {
            Base64Codec decoder = new Base64Codec(null, ((AuthenticatorSettings)this).a);
            decoder.SetEncoded(StringUtil2.GetLatin1Bytes(data));
            decoder.SetFormat(1);
            decoder.DecodeEncoded();
            pending.Append(decoder.GetPlain());
            ProcessPending(false);
        }

        public void ProcessStream(ByteStream input, ByteStream output)
        {
            // The IV is read as the first ivLength bytes of the stream, matching what
            // EncryptionTransform2.EncryptStream writes when writeIv is set. A short read throws
            // before any decryption.
            byte[] iv = new byte[ivLength];
            if (input.ReadOrMinusOne(iv) != iv.Length)
            {
                throw new CodedException("Can not read IV");
            }

            if (IsPreserveWhitespace())
            {
                aesCipher.SetIv(iv);
                aesCipher.SetInputStream(input);
                aesCipher.SetOutputStream(output);
                aesCipher.DecryptFile();
            }
            else
            {
                if (XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), DesName))
                {
                    this.desCipher.SetIv(iv);
                    this.desCipher.SetInputStream(input);
                    this.desCipher.SetOutputStream(output);
                    this.desCipher.DecryptFile();
                }
                else
                {
                    this.defaultCipher.SetIv(iv);
                    this.defaultCipher.SetInputStream(input);
                    this.defaultCipher.SetOutputStream(output);
                    this.defaultCipher.DecryptFile();
                }
            }
        }

        public void GetNameText()
        {
            // Passes the final flag with whatever bytes are left, so the cipher can emit what it
            // still holds.
            ProcessPending(true);
            this.TraceDebug("Decrypting finished.");
            // traceText only grows when the tracer's aY() returns 3, so this length is 0
            // otherwise.
            TraceError(this.FormatIntWith("Decrypt result length: {0}", traceText.CountBytes()));
        }

        public string GetResult()
        {
            return this.result.GetText();
        }

        private void ProcessPending(bool final)
        {
            // All pending bytes are moved into a local chunk and pending is advanced past them, so
            // each call handles exactly the bytes fed since the previous one.
            int available = pending.CountBytes();
            BinaryBuffer chunk = new BinaryBuffer();
            chunk.Append(pending.ToArray(), available);
            this.AdvanceCursorTo(pending, available);
            if (state == StateReadingIv)
            {
                // Takes only what the IV still lacks. With ivLength 16, 10 IV bytes already held
                // and a 20-byte chunk, take is 6: the IV completes and the chunk keeps 14 bytes
                // for decryption.
                int take = chunk.CountBytes() > ivLength - ivBuffer.CountBytes() ? ivLength - ivBuffer.CountBytes() : chunk.CountBytes();
                if (take > 0)
                {
                    ivBuffer.Append(chunk.ToArray(), take);
                    this.AdvanceCursorTo(chunk, take);
                }

                // While the IV is still short nothing is decrypted. This holds on the final call
                // too, so input shorter than the IV yields no output.
                if (ivBuffer.CountBytes() != ivLength)
                {
                    return;
                }

                // The cipher gets the gathered IV before its first DecryptBytes call.
                ApplyIv(ivBuffer.ToArray());
                state = StateDecrypting;
            }

            // This is not an else, so the bytes left in chunk once the IV completes are decrypted
            // in the same call.
            if (state == StateDecrypting)
            {
                this.DecryptChunk(chunk.ToArray(), final);
            }
        }

        private void ApplyIv(byte[] iv)
        {
            if (IsPreserveWhitespace())
            {
                aesCipher.SetIv(iv);
            }
            else
            {
                if (XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), DesName))
                {
                    this.desCipher.SetIv(iv);
                }
                else
                {
                    this.defaultCipher.SetIv(iv);
                }
            }
        }

        private void DecryptChunk(byte[] data, bool final)
        {
            byte[] decrypted = null;
            if (IsPreserveWhitespace())
            {
                decrypted = aesCipher.DecryptBytes(data, final);
            }
            else if (XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), DesName))
            {
                decrypted = this.desCipher.DecryptBytes(data, final);
            }
            else
            {
                decrypted = this.defaultCipher.DecryptBytes(data, final);
            }

            // Empty cipher output produces no event and no text.
            if (decrypted.Length != 0)
            {
                TraceResult(decrypted);
                if (writer != null)
                {
                    // Bytes become text at one Latin-1 char per byte. Event type 0 carries them as
                    // text to the writer, which is EncryptedDataDecryptor when that class drives
                    // this transform.
                    writer.ForwardEvent(0, StringUtil2.ToLatin1String(decrypted));
                }
                else
                {
                    this.result.AppendString(StringUtil2.ToLatin1String(decrypted));
                }
            }
        }

        private void TraceResult(byte[] data)
        {
            // Plain text is kept for the trace only when the tracer's aY() returns 3.
            if (GetTracer() != null && GetTracer().aY() == 3)
            {
                traceText.AppendString(StringUtil2.ToLatin1String(data));
            }
        }
    }
}
