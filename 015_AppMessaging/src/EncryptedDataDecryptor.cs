/*
 * Parses a document containing XML Encryption elements and replaces each EncryptedData with its
 * decrypted content. DispatchBase receives the parse events, swallows everything inside
 * EncryptedData and EncryptedKey, and passes the rest to the base writer. At an EncryptedData
 * start tag, StartEncryptedData pairs the element with a parsed EncryptedType and its key,
 * recovers the symmetric key when needed, and starts the shared DecryptionTransform2. CipherValue
 * text is fed to that transform and the end tag flushes it. Its plain text comes back through
 * ForwardEvent and goes on to the sink's Go method.
 */
namespace App.Messaging
{
    internal sealed class EncryptedDataDecryptor : XmlNamespaceWriter
    {
        private DecryptionEventSink events;
        private ObjectList encryptedDataList;
        private ObjectList encryptedKeyList;
        private BinaryBuffer symmetricKey;
        private CertificateHolder certificate;
        private int dataIndex;
        private int keyIndex;
        private bool inEncryptedKey;
        private bool inEncryptedData;
        private bool inCipherValue;
        /// <summary>
        /// One transform is reused for every EncryptedData: BeginDecrypt resets its state each
        /// time, and it forwards plain text back to this object.
        /// </summary>
        private DecryptionTransform2 decryptor = new DecryptionTransform2();
        private ByteBuffer2 decryptedXml = new ByteBuffer2();
        public EncryptedDataDecryptor() : base(null, new object())
        {
        }

        /// <summary>
        /// dataList and keyList hold EncryptedType objects. key is used only for an EncryptedData
        /// that no EncryptedKey is paired with, and cert only for RSA key recovery. Both indexes
        /// start at -1, so positional lookup begins at entry 0.
        /// </summary>
        public void Decrypt(DecryptionEventSink sink, ObjectList dataList, ObjectList keyList, BinaryBuffer key, CertificateHolder cert)
        {
            events = sink;
            encryptedDataList = dataList;
            this.encryptedKeyList = keyList;
            symmetricKey = key;
            certificate = cert;
            dataIndex = -1;
            keyIndex = -1;
            inEncryptedKey = false;
            inEncryptedData = false;
            inCipherValue = false;
            decryptedXml.Reset();
            this.TraceDebug("Starting to decrypt EncryptedData content.");
            ProcessSource();
            this.TraceDebug("EncryptedData content decrypted.");
            TraceDecryptedXml();
        }

        private void TraceDecryptedXml()
        {
            decryptedXml.Reset();
            TraceError("Decrypted XML:");
            TraceError(decryptedXml.GetText());
        }

        protected internal override void DispatchBase(int eventType, string text, string prefix, string name, string namespaceUri)
        {
            // Event types as used here: 1 is a start tag, 0 is text and 2 is an end tag.
            bool consumed = false;
            if (eventType == 1)
            {
                if (IsNamespaceMatch(name, "EncryptedKey", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedKey = true;
                }

                if (IsNamespaceMatch(name, "EncryptedData", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedData = true;
                    this.TraceDebug("Found EncryptedData element start tag, starting to decrypt.");
                    this.StartEncryptedData();
                }

                // A CipherValue counts only inside EncryptedData and outside any nested
                // EncryptedKey, so a wrapped key's cipher value is never fed in as data.
                if (IsNamespaceMatch(name, "CipherValue", XmlAlgorithmMapper.XmlEncNamespace) && inEncryptedData && !inEncryptedKey)
                {
                    inCipherValue = true;
                }
            }

            if (eventType == 0 && inCipherValue)
            {
                this.FeedCipherValue(text);
            }

            // Flags are set for start tags above and cleared for end tags below this check, so the
            // EncryptedData and EncryptedKey tags themselves are swallowed along with their
            // content.
            if (inEncryptedKey || inEncryptedData)
            {
                consumed = true;
            }

            if (eventType == 2)
            {
                if (IsNamespaceMatch(name, "EncryptedKey", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedKey = false;
                }

                if (IsNamespaceMatch(name, "EncryptedData", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedData = false;
                    this.FinishEncryptedData();
                    this.TraceDebug("Found EncryptedData element end tag, decrypt succeeded.");
                }

                if (IsNamespaceMatch(name, "CipherValue", XmlAlgorithmMapper.XmlEncNamespace) && inEncryptedData && !inEncryptedKey)
                {
                    inCipherValue = false;
                }
            }

            if (!consumed)
            {
                base.DispatchBase(eventType, text, prefix, name, namespaceUri);
            }
        }

        private void StartEncryptedData()
        {
            ByteBuffer2 id = new ByteBuffer2();
            // The Id attribute of the current start tag selects the parsed EncryptedData. When no
            // entry matches, FindEncryptedData falls back to the next entry in list order.
            id.SetText(GetAttributeValueByName("Id"));
            EncryptedType data = FindEncryptedData(id.GetText());
            // The key is looked up by the parsed entry's Id, not by the attribute read above.
            EncryptedType key = FindEncryptedKey(data.Id.GetText());
            string algorithm = ((XmlAlgorithmMapper)this).MapEncryptionUriToName(data.EncryptionAlgorithm.GetText());
            ByteBuffer2 digest = new ByteBuffer2();
            if (key != null)
            {
                MapDigestUriToName(key.DigestAlgorithm.GetText(), digest);
            }

            this.TraceDebug(this.FormatWithArg("Algorithm: {0}", algorithm));
            this.TraceDebug(this.FormatWithArg("DigestMethod Algorithm: {0}", digest.GetText()));
            events.OnAlgorithm(algorithm);
            // The key name comes from the EncryptedKey when there is one. Otherwise it comes from
            // the EncryptedData's KeyInfo, and only when that has a KeyName.
            if (key != null)
            {
                events.OnKeyName(key.KeyInfo.KeyName.GetText());
            }
            else if (data.KeyInfo.KeyName.CountBytes() > 0)
            {
                events.OnKeyName(data.KeyInfo.KeyName.GetText());
            }

            events.OnEncryptedDataInfo(data.Id.GetText(), ((XmlAlgorithmMapper)this).GetReferenceKindIndex(data.Type.GetText()), data.MimeType.GetText());
            // With no EncryptedKey, the caller's symmetric key is used as given.
            if (key == null)
            {
                decryptor.BeginDecrypt(this, symmetricKey, algorithm);
            }
            else
            {
                BinaryBuffer decryptedKey = new BinaryBuffer();
                BinaryBuffer encryptedKey = new BinaryBuffer();
                bool useOaep = false;
                encryptedKey.SetString(key.CipherValue.GetText());
                encryptedKey.DecodeBase64();
                // OAEP is chosen when B returns 0 against either OAEP URI; any other key algorithm
                // goes through RSA with OAEP off.
                if (B(XmlAlgorithmMapper.RsaOaepMgf1pUri, key.EncryptionAlgorithm.GetText()) == 0 || B(RsaOaepUri, key.EncryptionAlgorithm.GetText()) == 0)
                {
                    this.TraceDebug("Using OAEP.");
                    useOaep = true;
                }

                RsaCipher rsa = new RsaCipher(null, new object());
                this.TraceDebug("Starting to decrypt SymmetricKey using input Cert. Algorithm: RSA.");
                rsa.SetUseOaep(useOaep);
                if (useOaep)
                {
                    ByteBuffer2 mgfDigest = new ByteBuffer2();
                    this.MapDigestUriToShortName(key.MgfAlgorithm.GetText(), mgfDigest);
                    // An MGF URI that maps to no name falls back to the mgf1sha1 URI.
                    if (mgfDigest.CountBytes() == 0)
                    {
                        this.MapDigestUriToShortName("http://www.w3.org/2009/xmlenc11#mgf1sha1", mgfDigest);
                    }

                    rsa.SetDigestAlgorithm(mgfDigest.GetText());
                    // OAEPparams text is base64-decoded, then run through ComputeHashBytes, and
                    // that result is what the RSA cipher receives.
                    if (key.OaepParams.CountBytes() > 0)
                    {
                        ByteBuffer2 encodedParams = new ByteBuffer2();
                        ByteBuffer2 decodedParams = new ByteBuffer2();
                        encodedParams.AppendString(key.OaepParams.GetText());
                        encodedParams.DecodeBase64();
                        SignatureHelpers.ComputeHashBytes(encodedParams.GetBuffer(), encodedParams.CountBytes(), decodedParams);
                        rsa.SetOaepParameters(decodedParams.GetText());
                    }
                }

                rsa.SetInputData(encryptedKey.ToArray());
                // The hash index comes from the EncryptedKey's DigestMethod name, or from SHA1
                // when it had none. EncryptedType writes no DigestMethod for SHA-1, so this
                // default matches it.
                if (digest.CountBytes() > 0)
                {
                    rsa.SetHashAlgorithmIndex(((XmlAlgorithmMapper)this).RegisterNamespaceDeclaration(digest.GetText()));
                }
                else
                {
                    rsa.SetHashAlgorithmIndex(((XmlAlgorithmMapper)this).RegisterNamespaceDeclaration("SHA1"));
                }

                rsa.SetEncryptionCertificate(certificate);
                // The RSA cipher's Encrypt call with the certificate produces the bytes that
                // become the symmetric key for the data.
                rsa.Encrypt();
                decryptedKey.SetArray(rsa.GetOutputData());
                this.TraceDebug("SymmetricKey decrypted.");
                decryptor.BeginDecrypt(this, decryptedKey, algorithm);
            }
        }

        private void FinishEncryptedData()
        {
            decryptor.GetNameText();
        }

        private void FeedCipherValue(string text)
        {
            decryptor.FeedBase64(text);
        }

        private EncryptedType FindEncryptedData(string id)
        {
            // An entry matches when g(id) is positive and B returns 0 for the two Ids. A match
            // also moves dataIndex, so later positional lookups continue after it.
            for (int i = 0; i < encryptedDataList.Size(); i++)
            {
                EncryptedType candidate = (EncryptedType)encryptedDataList.Get(i);
                if (((AuthenticatorSettings)this).g(id) > 0 && B(id, candidate.Id.GetText()) == 0)
                {
                    dataIndex = i;
                    return candidate;
                }
            }

            // Without a match, the entry after dataIndex is taken; once the list is used up, the
            // result is null.
            if (dataIndex + 1 < encryptedDataList.Size())
            {
                dataIndex++;
                return (EncryptedType)encryptedDataList.Get(dataIndex);
            }

            return null;
        }

        private EncryptedType FindEncryptedKey(string dataId)
        {
            // When g(dataId) is 0, keys are handed out in list order. Otherwise the first key
            // whose ReferenceUris hold the Id is returned, and null means no key.
            if (((AuthenticatorSettings)this).g(dataId) == 0)
            {
                if (keyIndex + 1 < this.encryptedKeyList.Size())
                {
                    keyIndex++;
                    return (EncryptedType)this.encryptedKeyList.Get(keyIndex);
                }
            }
            else
            {
                for (int i = 0; i < this.encryptedKeyList.Size(); i++)
                {
                    EncryptedType candidate = (EncryptedType)this.encryptedKeyList.Get(i);
                    if (candidate.ReferenceUris.IndexOf(dataId) != -1)
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }

        protected internal override void FinishDocument2()
        {
            base.FinishDocument2();
            // The sink's aJ is called only after the base writer has finished the document.
            events.aJ();
        }

        protected internal override void ForwardEvent(int eventType, string text)
        {
            // Plain text from the transform arrives here. It is copied into decryptedXml only when
            // the tracer's aY() returns 3, and it is handed to the sink's Go on every call.
            if (GetTracer() != null && GetTracer().aY() == 3)
            {
                decryptedXml.AppendString(text);
            }

            events.Go(eventType, text);
        }
    }
}
