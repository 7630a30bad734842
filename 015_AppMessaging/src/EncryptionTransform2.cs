namespace App.Messaging
{
    internal sealed class EncryptionTransform2 : CipherAlgorithmBase2
    {
        private XmlNamespaceWriter writer;
        private WrapTransform desCipher;
        private PlainTransform aesCipher;
        private KeySizeAttribute defaultCipher;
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
            base.AlgorithmUri.y(algorithm);
            this.GenerateIv(algorithm, iv);
            result.u();
            traceText.u();
            if (target != null)
            {
                base.SetTracer(target.GetTracer());
            }

            this.TraceDebug("Starting to encrypt data.");
            this.TraceDebug(this.FormatWithArg("Algorithm: {0}.", algorithm));
            if (IsPreserveWhitespace())
            {
                aesCipher = new PlainTransform(null, new object());
                int keySize = 128;
                if (this.BufferContains(base.AlgorithmUri.B(), XmlAlgorithmMapper.Aes192Name))
                {
                    keySize = 192;
                }

                if (this.BufferContains(base.AlgorithmUri.B(), Aes256Name))
                {
                    keySize = 256;
                }

                aesCipher.SetKeySizeOverride(keySize);
                aesCipher.SetKeyBytes(key.u());
                aesCipher.SetIv(iv.F());
                if (GetTokenText())
                {
                    aesCipher.SetAuthTagIncluded(true);
                    aesCipher.SetAuthTagLength(128);
                    aesCipher.SetCipherMode(6);
                }
            }
            else if (XmlAlgorithmMapper.MatchesPattern(base.AlgorithmUri.B(), DesName))
            {
                desCipher = new WrapTransform(null, new object());
                desCipher.SetKeyBytes(key.u());
                desCipher.SetIv(iv.F());
            }
            else
            {
                defaultCipher = new KeySizeAttribute(null, new object());
                defaultCipher.SetKeyBytes(key.u());
                defaultCipher.SetIv(iv.F());
            }

            pending.Append(iv.F(), iv.w());
        }

        public void EncryptString(string text)
        {
            EncryptChunk(StringUtil2.GetLatin1Bytes(text), false);
        }

        public void EncryptStream(ByteStream input, ByteStream output, bool writeIv)
        {
            if (IsPreserveWhitespace())
            {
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
                if (XmlAlgorithmMapper.MatchesPattern(base.AlgorithmUri.B(), DesName))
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
            EncryptChunk(AuthenticatorSettings.f, true);
            this.TraceDebug("Encrypting finished.");
            TraceError(this.FormatWithArg("Encrypt result: {0}", traceText.B()));
            traceText.u();
        }

        public string GetNameText()
        {
            Base64Codec encoder = new Base64Codec(null, ((AuthenticatorSettings)this).a);
            encoder.SetFormat(1);
            encoder.SetEncoded(result.F());
            encoder.DecodeEncoded();
            encoder.EncodePlain();
            result.E(encoder.GetEncoded());
            return result.B();
        }

        private void EncryptChunk(byte[] data, bool final)
        {
            byte[] encrypted = null;
            if (IsPreserveWhitespace())
            {
                encrypted = aesCipher.EncryptBytes(data, final);
            }
            else if (XmlAlgorithmMapper.MatchesPattern(base.AlgorithmUri.B(), DesName))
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
                int length = pending.CountBytes() / 3 * 3;
                ByteBuffer2 encoded = new ByteBuffer2();
                BinaryBuffer block = new BinaryBuffer();
                if (final)
                {
                    length = pending.CountBytes();
                }

                block.Append(pending.u(), length);
                encoded.y(StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(block.u(), false)));
                this.AdvanceCursorTo(pending, length);
                TraceResult(encoded.B());
                if (this.writer != null)
                {
                    this.writer.ForwardEvent(0, encoded.B());
                }
                else
                {
                    result.w(encoded.B());
                }
            }
        }

        private void TraceResult(string text)
        {
            if (GetTracer() != null && GetTracer().aY() == 3)
            {
                traceText.w(text);
            }
        }

        private void GenerateIv(string algorithm, ByteBuffer2 iv)
        {
            int ivBits = 0;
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
            iv.u();
            SignatureHelpers.AppendInt(iv, ivBits);
        }
    }
}
