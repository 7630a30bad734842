using System;

namespace App.Messaging
{
    /// <summary>
    /// Generates EncryptedData element content.
    /// </summary>
    internal sealed class EncryptedDataWriter : DecryptionEventSink
    {
        /// <summary>
        /// DecryptionEventSink object for callback processing.
        /// </summary>
        private DecryptionEventSink eventSink;
        /// <summary>
        /// Elements to use in the encryption process. Each element represents an XML element to encrypt with its XPath, ID and type.
        /// </summary>
        private ObjectList elements;
        /// <summary>
        /// Symmetric key for encryption.
        /// </summary>
        private BinaryBuffer symmetricKey;
        /// <summary>
        /// Recipient certificate to use in the encryption process. This object is used to encrypt a symmetric key used in encryption process.
        /// </summary>
        private CertificateHolder recipientCert;
        /// <summary>
        /// List of the generated EncryptedKey elements.
        /// </summary>
        private StringList encryptedKeys;

        /// <summary>
        /// List of the XPaths where the EncryptedKey elements are placed.
        /// </summary>
        private StringList encryptedKeyXPaths;
        /// <summary>
        /// Index of the currently encrypted element.
        /// </summary>
        private int currentElement;
        /// <summary>
        /// Indicates if encryption is in progress.
        /// </summary>
        private bool encrypting;
        /// <summary>
        /// Method how currently encrypted element should be encrypted. 0 = Content only, 1 = Current element and content.
        /// </summary>
        private int encryptionMethod;

        /// <summary>
        /// List indicating which element(s) have been encrypted.
        /// </summary>
        private StringList elementStates = new StringList();
        /// <summary>
        /// Parts of the XPath of the actually processed XML element.
        /// </summary>
        private ByteBuffer2 processedXPaths = new ByteBuffer2();
        /// <summary>
        /// Object for encrypting the currently processed elements.
        /// </summary>
        private EncryptionTransform2 transform = new EncryptionTransform2();
        /// <summary>
        /// Object for storing the parameters of the EncryptedData element and encryption process.
        /// </summary>
        private EncryptedType encryptedData = new EncryptedType();
        /// <summary>
        /// StringBuilder for constructing EncryptedData element.
        /// </summary>
        private ByteBuffer2 output = new ByteBuffer2();
        /// <summary>
        /// StringBuilder for storing the RSA hash algorithm name.
        /// </summary>
        private ByteBuffer2 rsaHashAlgorithm = new ByteBuffer2();
        /// <summary>
        /// StringBuilder for storing the MGF1 hash algorithm name.
        /// </summary>
        private ByteBuffer2 mgf1HashAlgorithm = new ByteBuffer2();
        /// <summary>
        /// StringBuilder for storing the OAEPparams value.
        /// </summary>
        private ByteBuffer2 oaepParams = new ByteBuffer2();

        /// <summary>
        /// Constructs EncryptedDataWriter object.
        /// </summary>
        public EncryptedDataWriter() : base(null, new object())
        {
        }

        /// <summary>
        /// Starts EncryptedData content generation process.
        /// </summary>
        /// <param name="sink">DecryptionEventSink object for callback.</param>
        /// <param name="encryptionElements">Elements with the encryption settings.</param>
        /// <param name="key">Symmetric key for encryption.</param>
        /// <param name="certificate">X509 certificate used to encrypt the symmetric key.</param>
        /// <param name="keyList">List where the EncryptedKey elements will be stored.</param>
        /// <param name="keyXPathList">List where the XPaths of the EncryptedKey elements will be stored.</param>
        public void Generate(DecryptionEventSink sink, ObjectList encryptionElements, BinaryBuffer key, CertificateHolder certificate, StringList keyList, StringList keyXPathList)
        {
            this.TraceDebug("Starting to generate EncryptedData content.");
            this.TraceDebug(this.FormatWithArg("Output file path: {0}.", this.GetOutputFilePath()));

            this.eventSink = sink;

            this.elements = encryptionElements;
            this.symmetricKey = key;
            this.recipientCert = certificate;
            this.encryptedKeyXPaths = keyXPathList;
            this.encryptedKeys = keyList;

            this.currentElement = -1;
            this.encrypting = false;
            this.encryptionMethod = -1;

            int count = this.elements.Size();

            this.elementStates.Clear();
            keyXPathList.Clear();
            keyList.Clear();
            this.elementStates.SetSize(count);

            this.processedXPaths.Reset();
            this.output.Reset();

            int stateIndex;
            for (stateIndex = 0; stateIndex < this.elementStates.Size(); stateIndex++)
            {
                this.elementStates.SetNumber(stateIndex, 0);
            }

            ByteBuffer2 xPaths = new ByteBuffer2();
            int elementIndex;
            for (elementIndex = 0; elementIndex < this.elements.Size(); elementIndex++)
            {
                EncryptedElementInfo element = (EncryptedElementInfo)this.elements.Get(elementIndex);
                if (xPaths.CountBytes() > 0)
                    xPaths.AppendString(",");
                xPaths.AppendString(element.GetXPath());
            }

            if (this.elements.Size() == 0)
                xPaths.AppendString("/");

            this.DeleteFileSafely(xPaths.GetText());
            this.SetMatchMode(2);

            this.RecordSpan(0, 0);

            this.ProcessSource();

            this.RecordSpan(100, 0);

            this.TraceDebug("EncryptedData content generated.");

            this.ReportOutput();
        }

        /// <summary>
        /// Sends the created EncryptedData element to the user through the event.
        /// </summary>
        private void ReportOutput()
        {
            this.TraceError("EncryptedData XML:");
            this.TraceError(this.output.GetText());
            this.output.Reset();
        }

        /// <summary>
        /// Retrieves the index of the encryption element specified by the XPath.
        /// </summary>
        /// <param name="xPath">XPath to find from the encryption elements.</param>
        /// <returns>Index of the element with specified XPath.
        /// If no element is found from the encryption elements the return value is -1.</returns>
        private int FindElementIndex(string xPath)
        {
            int index;

            for (index = 0; index < this.elements.Size(); index++)
            {
                EncryptedElementInfo element = (EncryptedElementInfo)this.elements.Get(index);

                StringList parts = new StringList();
                this.TokenizeIntoList(element.GetXPath(), ",", parts);

                int partIndex;
                for (partIndex = 0; partIndex < parts.Size(); partIndex++)
                {
                    if (this.B(parts.Get(partIndex), xPath) == 0)
                    {
                        return index;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Processes the XML element.
        /// </summary>
        /// <param name="type">Type of the XML element.</param>
        /// <param name="name">Name of the XML element.</param>
        /// <param name="ns">Namespace of the XML element.</param>
        /// <param name="value">Value of the XML element.</param>
        /// <param name="attributes">All attributes of the XML element, attribute=value&attribute=value.</param>
        protected internal override void DispatchBase(int type, string name, string ns, string value, string attributes)
        {
            this.SeekAndProcess(StringUtil2.GetUtf8Bytes(name).Length, 0);
            NamespaceScope scope = this.GetTopFrame();
            int index = -1;
            int method = 0;

            String xPath = null;
            bool matched = scope != null && scope.IsEnabled();
            if (matched)
            {
                xPath = this.GetMatchedNamespace();
                index = this.FindElementIndex(xPath);
            }

            if (index != -1)
            {
                EncryptedElementInfo element = (EncryptedElementInfo)this.elements.Get(index);
                method = element.GetIndex();
            }

            bool passedOn = false;

            if (type == 1)
            {
                if (matched)
                {
                    if (!this.encrypting)
                    {

                        this.encrypting = true;
                        this.currentElement = index;
                        this.encryptionMethod = method;

                        if (this.encryptionMethod == 1)
                        {
                            base.DispatchBase(type, name, ns, value, attributes);
                            passedOn = true;
                        }

                        this.TraceDebug(this.FormatWithArg("Current XML element matches encrypted data, XML element: {0}.", xPath));

                        this.StartEncryptedData();
                    }
                    else if (this.currentElement != index)
                    {
                        throw new CodedException(610, "Invalid encrypted data.");
                    }
                }
            }

            bool encrypted = false;
            if (this.encrypting)
            {
                if (this.encryptionMethod == 0)
                    encrypted = true;
                else if (this.encryptionMethod == 1)
                    encrypted = !matched || (type != 1 && !(type == 2));

                if (encrypted)
                    this.AddContent(name);
            }

            if (type == 2)
            {
                if (matched)
                {
                    if (this.processedXPaths.CountBytes() > 0)
                        this.processedXPaths.AppendString(",");

                    this.processedXPaths.AppendString(xPath);

                    if (this.IsElementComplete())
                    {
                        this.processedXPaths.Reset();

                        if (this.currentElement != -1)
                            this.elementStates.SetNumber(this.currentElement, 1);
                        this.EndEncryptedData();

                        this.TraceDebug(this.FormatWithArg("XML element \"{0}\" encrypted data generated.", xPath));
                        this.currentElement = -1;
                        this.encrypting = false;
                    }
                }
            }

            if (!encrypted && !passedOn)
                base.DispatchBase(type, name, ns, value, attributes);
        }

        /// <summary>
        /// Generates a symmetric key of the length required by the encryption algorithm.
        /// </summary>
        /// <param name="algorithm">Encryption algorithm.</param>
        /// <param name="key">BinaryBuffer object used to store the key.</param>
        private void GenerateSymmetricKey(string algorithm, BinaryBuffer key)
        {
            int keyLength = 0;

            if (XmlAlgorithmMapper.MatchesPattern(algorithm, XmlAlgorithmMapper.Aes128Name))
                keyLength = 128;
            else if (XmlAlgorithmMapper.MatchesPattern(algorithm, DesName))
                keyLength = 64;
            else if (XmlAlgorithmMapper.MatchesPattern(algorithm, XmlAlgorithmMapper.TripleDesName) || XmlAlgorithmMapper.MatchesPattern(algorithm, XmlAlgorithmMapper.Aes192Name))
                keyLength = 192;
            else
                keyLength = 256;

            keyLength /= 8;

            byte[] keyBytes = new byte[keyLength];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(keyBytes);
            }
            key.Reset();
            key.SetArray(keyBytes);

        }

        /// <summary>
        /// Creates the EncryptedData element from object parameters.
        /// </summary>
        private void StartEncryptedData()
        {
            EncryptedElementInfo element = null;
            this.eventSink.OnDigestAlgorithm("");

            if (this.currentElement != -1)
                element = (EncryptedElementInfo)this.elements.Get(this.currentElement);

            //Encryption method
            string algorithm = this.eventSink.GetDefaultAlgorithm();

            ByteBuffer2 encryptedKeyXml = new ByteBuffer2();
            this.encryptedData.FinishDocument();

            if (this.currentElement == -1)
            {
                this.encryptedData.Id.SetText("");
            }
            else
            {
                this.encryptedData.Id.SetText(element.GetElementId());
                this.encryptedData.MimeType.SetText(element.GetTypeUri());
            }

            BinaryBuffer key = null;
            BinaryBuffer generatedKey = new BinaryBuffer();

            if (this.symmetricKey.CountBytes() > 0)
            {
                key = this.symmetricKey;
            }
            else if (this.recipientCert != null)
            {
                this.TraceDebug("SymmetricKey is empty, generating SymmetricKey using random bytes.");

                this.GenerateSymmetricKey(algorithm, generatedKey);
                key = generatedKey;
            }

            if (this.recipientCert != null)
            {
                //Encrypt the symmetric key
                this.TraceDebug("Starting to encrypt SymmetricKey using RecipientCert.");
                this.TraceDebug(this.FormatWithArg("Algorithm: RSA. Using OAEP: {0}", this.eventSink.ShouldUseOaep() ? "True" : "False"));

                ByteBuffer2 cipherValue = new ByteBuffer2();

                RsaCipher cipher = new RsaCipher(null, new object());
                cipher.SetRecipientCertificate(this.recipientCert);
                cipher.SetUseOaep(this.eventSink.ShouldUseOaep());
                cipher.SetInputData(key.ToArray());

                if (this.mgf1HashAlgorithm.CountBytes() > 0)
                    cipher.SetDigestAlgorithm(this.mgf1HashAlgorithm.GetText());
                else
                    cipher.SetDigestAlgorithm("SHA1");

                if (this.rsaHashAlgorithm.CountBytes() > 0)
                    cipher.SetHashAlgorithmIndex(this.RegisterNamespaceDeclaration(this.rsaHashAlgorithm.GetText()));
                else
                    cipher.SetHashAlgorithmIndex(this.RegisterNamespaceDeclaration("SHA1"));

                if (this.oaepParams.CountBytes() > 0)
                    cipher.SetOaepParameters(this.oaepParams.GetText());

                cipher.Decrypt();

                BinaryBuffer encryptedBytes = new BinaryBuffer();
                encryptedBytes.SetArray(cipher.GetOutputData());

                cipherValue.SetText(StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(encryptedBytes.ToArray(), false)));

                this.TraceDebug("SymmetricKey encrypted.");
                this.TraceError(this.FormatWithArg("Cipher value: {0}", cipherValue.GetText()));

                EncryptedType encryptedKey = new EncryptedType();
                encryptedKey.IsEncryptedKey = true;

                if (this.g(this.eventSink.GetKeyName()) > 0)
                {
                    encryptedKey.KeyInfo.KeyName.SetText(this.eventSink.GetKeyName());
                }

                if (this.currentElement != -1 && this.g(element.GetElementId()) > 0)
                {
                    encryptedKey.ReferenceUris.Append(element.GetElementId());
                }

                encryptedKey.EncryptionAlgorithm.SetText(this.eventSink.ShouldUseOaep() ? XmlAlgorithmMapper.RsaOaepMgf1pUri : XmlAlgorithmMapper.RsaPkcs1Uri);

                //DigestMethod value
                if (this.rsaHashAlgorithm.CountBytes() > 0)
                {
                    ByteBuffer2 digestUri = new ByteBuffer2();
                    this.MapDigestNameToUri(this.rsaHashAlgorithm.GetText(), digestUri);
                    encryptedKey.DigestAlgorithm.SetText(digestUri.GetText());
                }

                //MGF algorithm value
                if (this.mgf1HashAlgorithm.CountBytes() > 0)
                {
                    ByteBuffer2 mgfUri = new ByteBuffer2();
                    XmlAlgorithmMapper.MapDigestNameToMgf1Uri(this.mgf1HashAlgorithm.GetText(), mgfUri);
                    encryptedKey.MgfAlgorithm.SetText(mgfUri.GetText());
                }

                //OAEPParams value
                if (this.oaepParams.CountBytes() > 0)
                {
                    ByteBuffer2 paramBytes = new ByteBuffer2();
                    SignatureHelpers.DecodeHexInto(this.oaepParams.GetText(), paramBytes);
                    encryptedKey.OaepParams.Reset();
                    encryptedKey.OaepParams.AppendBase64(paramBytes.GetBuffer(), paramBytes.CountBytes());
                }

                encryptedKey.CipherValue.SetText(cipherValue.GetText());
                encryptedKey.WriteXml(encryptedKeyXml);

                this.TraceDebug("EncryptedKey element generated.");
                this.TraceError(this.FormatWithArg("EncryptedKey element: {0}", encryptedKeyXml.GetText()));

                if (this.g(this.eventSink.GetDigestAlgorithm()) == 0)
                {
                    this.encryptedData.KeyInfo.AppendedXml.SetText(encryptedKeyXml.GetText());
                }
                else
                {
                    this.encryptedKeys.Append(encryptedKeyXml.GetText());
                    this.encryptedKeyXPaths.Append(this.eventSink.GetDigestAlgorithm());
                }
            }
            else
            {
                if (this.symmetricKey.CountBytes() == 0)
                    throw new CodedException(612, "SymmetricKey or RecipientCert must be set.");

                key = this.symmetricKey;

                if (this.g(this.eventSink.GetKeyName()) > 0)
                {
                    this.encryptedData.KeyInfo.KeyName.SetText(this.eventSink.GetKeyName());
                }
            }

            this.MapEncryptionNameToUri(algorithm, this.encryptedData.EncryptionAlgorithm);
            this.MapReferenceKindToUri(this.encryptionMethod, this.encryptedData.Type);

            this.encryptedData.IsEncryptedKey = false;

            ByteBuffer2 startTag = new ByteBuffer2();
            this.encryptedData.WriteStartTag(startTag);

            this.ForwardEvent(0, startTag.GetText());

            this.transform.BeginEncrypt(this, key, algorithm);
        }

        /// <summary>
        /// Adds content.
        /// </summary>
        /// <param name="content">Content to add.</param>
        private void AddContent(string content)
        {
            this.transform.EncryptString(content);
        }

        /// <summary>
        /// Finishes the encryption, adds the closing tag '</EncryptedData>' and pushes the result to the output.
        /// </summary>
        private void EndEncryptedData()
        {
            ByteBuffer2 endTag = new ByteBuffer2();

            this.transform.FinishEncrypt();
            this.encryptedData.WriteEndTag(endTag);

            this.ForwardEvent(0, endTag.GetText());
        }

        /// <summary>
        /// Checks if we have encrypted enough elements so element encryption can stop.
        /// </summary>
        /// <returns>True if enough elements are encrypted.</returns>
        private bool IsElementComplete()
        {
            if (this.processedXPaths.TextEquals("/"))
                return true;

            if (this.currentElement == -1)
                return true;

            StringList processed = new StringList();
            StringList expected = new StringList();

            StringList found = new StringList();

            EncryptedElementInfo element = (EncryptedElementInfo)this.elements.Get(this.currentElement);

            this.TokenizeIntoList(this.processedXPaths.GetText(), ",", processed); //we need to get rid of the comma
            this.TokenizeIntoList(element.GetXPath(), ",", expected);

            if (expected.Size() != processed.Size())
                return false;

            found.SetSize(expected.Size());
            int i;
            for (i = 0; i < found.Size(); i++)
                found.SetNumber(i, 0);

            int j;
            for (j = 0; j < processed.Size(); j++)
            {
                int position = expected.IndexOf(processed.Get(j));
                if (position != -1)
                    found.SetNumber(position, 1);
            }

            int k;
            for (k = 0; k < found.Size(); k++)
            {
                if (found.GetNumber(k) == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Check that all elements have been encrypted.
        /// </summary>
        protected internal override void FinishDocument2()
        {
            int index;
            for (index = 0; index < this.elementStates.Size(); index++)
            {
                if (this.elementStates.GetNumber(index) == 0)
                {
                    //encrypted XML fail
                    EncryptedElementInfo element = (EncryptedElementInfo)this.elements.Get(index);
                    throw new CodedException(610, this.FormatWithArg("Failed to encrypt data: Cannot find XMLElement: \"{0}\".", element.GetXPath()));
                }
            }

            base.FinishDocument2();
        }

        /// <summary>
        /// Pushes the encrypted data content and stores it in the output if needed.
        /// </summary>
        /// <param name="eventType">Event called.</param>
        /// <param name="content">Content to add.</param>
        protected internal override void ForwardEvent(int eventType, string content)
        {
            if (this.GetTracer() != null && this.GetTracer().aY() == 3)
            {
                this.output.AppendString(content);
            }

            base.ForwardEvent(eventType, content);
        }

        /// <summary>
        /// Sets the RSA hash algorithm to use in encryption of the symmetric key.
        /// </summary>
        /// <param name="algorithm">Hash algorithm name.</param>
        public void SetMgf1Hash(string algorithm)
        {
            this.rsaHashAlgorithm.SetText(algorithm);
        }

        /// <summary>
        /// Retrieves the RSA hash algorithm to be used in encryption of the symmetric key.
        /// </summary>
        public string GetMgf1Hash()
        {
            return this.rsaHashAlgorithm.GetText();
        }

        /// <summary>
        /// Retrieves the MGF1 hash algorithm to use in encryption of the symmetric key.
        /// </summary>
        public string GetOaepHash()
        {
            return this.mgf1HashAlgorithm.GetText();
        }

        /// <summary>
        /// Sets the MGF1 hash algorithm to use in encryption of the symmetric key.
        /// </summary>
        /// <param name="algorithm">Hash algorithm name.</param>
        public void SetOaepHash(string algorithm)
        {
            this.mgf1HashAlgorithm.SetText(algorithm);
        }

        /// <summary>
        /// Retrieves the OAEPparams value.
        /// </summary>
        public string GetOaepParams()
        {
            return this.oaepParams.GetText();
        }

        /// <summary>
        /// Sets the OAEPParams value.
        /// </summary>
        /// <param name="value">OAEPParams value.</param>
        public void SetOaepParams(string value)
        {
            this.oaepParams.SetText(value);
        }
    }
}
