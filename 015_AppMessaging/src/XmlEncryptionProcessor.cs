/*
 * Drives XML encryption and decryption, and serves as the event sink and settings source for the
 * helper classes it creates. EncryptXml runs EncryptedDataWriter and then EncryptedKeyInserter.
 * The writer reads the algorithm, OAEP flag, key name and EncryptedKey XPath back through this
 * object's overrides. It fills encryptedKeys and encryptedKeyXPaths, which the inserter then
 * places in the document. DecryptXml uses EncryptedElementFinder to collect the EncryptedData and
 * EncryptedKey XML, parses each into an EncryptedType, and hands both lists to
 * EncryptedDataDecryptor. Error, text and data events are forwarded to the owner when it
 * implements IEncryptionEvents.
 */
namespace App.Messaging
{
    /// <summary>
    /// Processes XML encryption and decryption.
    /// </summary>
    internal sealed class XmlEncryptionProcessor : DecryptionEventSink, IEncryptionEvents, IEncryptionContext
    {
        /// <summary>
        /// List of the EncryptedData elements found in the document.
        /// </summary>
        private StringList encryptedDataXml = null;
        /// <summary>
        /// List of the EncryptedKey elements found in the document.
        /// </summary>
        private StringList encryptedKeyXml = null;
        /// <summary>
        /// Symmetric key used in the encryption process.
        /// </summary>
        private BinaryBuffer symmetricKey;
        /// <summary>
        /// Name of the key.
        /// </summary>
        private ByteBuffer2 keyName = null;
        /// <summary>
        /// XPath of the EncryptedKey elements.
        /// </summary>
        private ByteBuffer2 encryptedKeyXPath = null;
        /// <summary>
        /// XPaths where the generated EncryptedKey elements are placed.
        /// </summary>
        private StringList encryptedKeyXPaths = null;
        /// <summary>
        /// Generated EncryptedKey elements.
        /// </summary>
        private StringList encryptedKeys = null;
        /// <summary>
        /// XML to transcode.
        /// </summary>
        private ByteBuffer2 xml = null;
        /// <summary>
        /// Encryption algorithm.
        /// </summary>
        private ByteBuffer2 encryptionAlgorithm = null;
        /// <summary>
        /// RSA hash algorithm, used if OAEP is used.
        /// </summary>
        private ByteBuffer2 rsaHashAlgorithm = null;
        /// <summary>
        /// MGF1 hash algorithm, used if OAEP is used.
        /// </summary>
        private ByteBuffer2 mgf1HashAlgorithm = null;
        /// <summary>
        /// OAEP parameters value, used if OAEP is used.
        /// </summary>
        private ByteBuffer2 oaepParams = null;
        /// <summary>
        /// Used when OAEP padding should be used for RSA scheme.
        /// </summary>
        private bool useOaep = false;
        /// <summary>
        /// Set to false in the constructor; this class sets it nowhere else.
        /// </summary>
        private bool alternateMode = false;
        /// <summary>
        /// Certificate used to decrypt the symmetric key.
        /// </summary>
        private CertificateHolder recipientCert = null;
        /// <summary>
        /// Certificate used to encrypt the symmetric key.
        /// </summary>
        private CertificateHolder encryptionKey = null;
        /// <summary>
        /// Encrypted data models.
        /// </summary>
        private ObjectList encryptedDataModels = null;
        /// <summary>
        /// Elements to encrypt.
        /// </summary>
        private ObjectList elements = null;
        /// <summary>
        /// Parsed EncryptedData elements.
        /// </summary>
        private ObjectList encryptedDataItems = null;
        /// <summary>
        /// Parsed EncryptedKey elements.
        /// </summary>
        private ObjectList encryptedKeyItems = null;
        /// <summary>
        /// User-defined event handler object.
        /// </summary>
        private IEncryptionEvents events = null;

        /// <summary>
        /// Constructs XmlEncryptionProcessor object. Links the user-defined event handler and initializes variables.
        /// </summary>
        /// <param name="owner">User-defined event handler object.</param>
        /// <param name="context">Context object.</param>
        public XmlEncryptionProcessor(object owner, object context) : base(owner, context)
        {
            // The constructor body creates all buffers and lists here, before FlushDocument runs
            // below.
            this.encryptedDataXml = new StringList();
            this.encryptedKeyXml = new StringList();
            this.symmetricKey = new BinaryBuffer();
            this.keyName = new ByteBuffer2();
            this.encryptedKeyXPath = new ByteBuffer2();
            this.encryptedKeyXPaths = new StringList();
            this.encryptedKeys = new StringList();
            this.xml = new ByteBuffer2();
            this.encryptionAlgorithm = new ByteBuffer2();
            this.rsaHashAlgorithm = new ByteBuffer2();
            this.mgf1HashAlgorithm = new ByteBuffer2();
            this.oaepParams = new ByteBuffer2();
            this.encryptedDataModels = new ObjectList();
            this.elements = new ObjectList();
            this.encryptedDataItems = new ObjectList();
            this.encryptedKeyItems = new ObjectList();

            // Events reach the caller only when the owner implements IEncryptionEvents; otherwise
            // the forwarding overrides below do nothing.
            if (owner is IEncryptionEvents)
                this.events = (IEncryptionEvents)owner;

            // useOaep and alternateMode are set before the reset because FlushDocument does not
            // touch them. A CodedException from the reset is swallowed, so construction always
            // completes.
            try
            {
                this.useOaep = false;
                this.alternateMode = false;
                this.FlushDocument();
            }
            catch (CodedException)
            {
            }
        }

        /// <summary>
        /// These four overrides only pass events on to the owner's handler and drop them when there
        /// is none.
        /// </summary>
        public override void ReportError(int code, string message)
        {
            if (this.events != null)
                this.events.ReportError(code, message);
        }

        public override void OnEncryptedDataInfo(string id, int index, string value)
        {
            if (this.events != null)
                this.events.OnEncryptedDataInfo(id, index, value);
        }

        public override void NotifyText(string text)
        {
            if (this.events != null)
                this.events.NotifyText(text);
        }

        public override void NotifyData(long position, int offset, int length, bool[] flags)
        {
            if (this.events != null)
                this.events.NotifyData(position, offset, length, flags);
        }

        /// <summary>
        /// The certificate stored here is what EncryptElements passes to EncryptedDataWriter to
        /// encrypt the symmetric key.
        /// </summary>
        public CertificateHolder GetEncryptionKey()
        {
            return this.encryptionKey;
        }

        public void SetEncryptionKey(CertificateHolder certificate)
        {
            this.encryptionKey = certificate;
        }

        /// <summary>
        /// recipientCert is the certificate given to EncryptedDataDecryptor in
        /// DecryptEncryptedData, and FlushDocument sets it back to null.
        /// </summary>
        public CertificateHolder GetRecipientCert()
        {
            return this.recipientCert;
        }

        public void SetRecipientCert(CertificateHolder certificate)
        {
            this.recipientCert = certificate;
        }

        public ObjectList GetEncryptedDataModels()
        {
            return this.encryptedDataModels;
        }

        /// <summary>
        /// Returns the bytes currently held. EncryptedDataWriter fills this same buffer only when
        /// the caller supplied a key; a generated key stays inside the writer.
        /// </summary>
        public byte[] GetSymmetricKeyBytes()
        {
            return this.symmetricKey.ToArray();
        }

        /// <summary>
        /// Returns the list of elements to encrypt, which EncryptElements passes to the writer as
        /// its encryption elements.
        /// </summary>
        public ObjectList GetEncryptedKeyModels()
        {
            return this.elements;
        }

        public void SetSymmetricKeyBytes(byte[] key)
        {
            this.symmetricKey.SetArray(key);
        }

        /// <summary>
        /// EncryptedDataWriter reads the encryption algorithm from here. FlushDocument sets it to
        /// TripleDesName.
        /// </summary>
        public override string GetDefaultAlgorithm()
        {
            return this.encryptionAlgorithm.GetText();
        }

        public override void OnAlgorithm(string algorithm)
        {
            this.encryptionAlgorithm.SetText(algorithm);
        }

        public override void OnOaepMode(bool value)
        {
            this.useOaep = value;
        }

        public override bool ShouldUseOaep()
        {
            return this.useOaep;
        }

        public override void OnKeyName(string name)
        {
            this.keyName.SetText(name);
        }

        public override string GetKeyName()
        {
            return this.keyName.GetText();
        }

        /// <summary>
        /// Despite the names, this pair stores and returns the EncryptedKey XPath, the same value
        /// as the EncryptedKeyXPath property. EncryptedDataWriter clears it when it starts each
        /// EncryptedData and reads it afterwards. An empty value puts the EncryptedKey inside
        /// KeyInfo; a non-empty one queues it for EncryptedKeyInserter.
        /// </summary>
        public override void OnDigestAlgorithm(string xPath)
        {
            this.encryptedKeyXPath.SetText(xPath);
        }

        public override string GetDigestAlgorithm()
        {
            return this.encryptedKeyXPath.GetText();
        }

        public void SetRsaHashAlgorithm(string algorithm)
        {
            this.rsaHashAlgorithm.SetText(algorithm);
        }

        public string GetRsaHashAlgorithm()
        {
            return this.rsaHashAlgorithm.GetText();
        }

        public string GetMgf1HashAlgorithm()
        {
            return this.mgf1HashAlgorithm.GetText();
        }

        public void SetMgf1HashAlgorithm(string algorithm)
        {
            this.mgf1HashAlgorithm.SetText(algorithm);
        }

        public string GetOaepParams()
        {
            return this.oaepParams.GetText();
        }

        public void SetOaepParams(string value)
        {
            this.oaepParams.SetText(value);
        }

        /// <summary>
        /// Launches the encryption process.
        /// </summary>
        public void EncryptXml()
        {
            this.TraceInfo("Starting to encrypt XML.");
            base.i();

            try
            {
                // WriteTempFileName fills this.xml, and both steps below read its text: the writer
                // through GetReferenceKindIndex and the inserter through SetDocumentPath.
                this.WriteTempFileName(this.xml);

                this.RecordSegment(0, 100, 0, 0);

                // Encryption must come before insertion, because insertion consumes the keys and
                // XPaths the writer collects.
                this.EncryptElements();

                this.InsertEncryptedKeys();

                this.RecordSegment(0, 100, 100, 0);
            }
            finally
            {
                // Runs whether or not a step throws, then hands the xml text to DeleteFileSafely
                // and clears the buffer so the next run starts empty.
                this.TraceInfo("Finished encrypting XML.");

                this.DeleteFileSafely(this.xml.GetText());

                this.xml.Reset();
            }
        }

        /// <summary>
        /// Launches decryption process.
        /// </summary>
        public void DecryptXml()
        {
            this.TraceInfo("Starting to decrypt XML.");
            base.i();

            try
            {
                // When input arrives as a stream or eog is set, WriteTempFileName supplies a path
                // that becomes the input path for the parse and decrypt steps.
                if (this.InputStream != null || this.eog)
                {
                    ByteBuffer2 path = new ByteBuffer2();
                    this.WriteTempFileName(path);
                    base.SetInputPath(path.GetText());
                }

                this.RecordSegment(0, 100, 0, 0);

                // Parsing has to come first, because DecryptEncryptedData uses the item lists it
                // fills.
                this.ParseEncryptedElements();

                this.DecryptEncryptedData();

                this.RecordSegment(0, 100, 100, 0);
            }
            finally
            {
                this.TraceInfo("Finished decrypting XML.");

                // The input path is passed to DeleteFileSafely and then cleared even when
                // decryption fails.
                this.DeleteFileSafely(this.GetInputPath());
                base.SetInputPath("");
            }
        }

        /// <summary>
        /// Resets all functions. Sets default values for the variables.
        /// </summary>
        public override void FlushDocument()
        {
            base.FlushDocument();

            // Fields are declared as null, so any buffer or list that is still missing is created
            // here before it is cleared below.
            if (this.encryptedKeyXml == null)
                this.encryptedKeyXml = new StringList();
            if (this.encryptedDataXml == null)
                this.encryptedDataXml = new StringList();
            if (this.encryptedDataModels == null)
                this.encryptedDataModels = new ObjectList();
            if (this.elements == null)
                this.elements = new ObjectList();
            if (this.encryptedDataItems == null)
                this.encryptedDataItems = new ObjectList();
            if (this.encryptedKeyItems == null)
                this.encryptedKeyItems = new ObjectList();
            if (this.symmetricKey == null)
                this.symmetricKey = new BinaryBuffer();
            if (this.keyName == null)
                this.keyName = new ByteBuffer2();
            if (this.encryptedKeyXPaths == null)
                this.encryptedKeyXPaths = new StringList();
            if (this.encryptedKeys == null)
                this.encryptedKeys = new StringList();
            if (this.encryptedKeyXPath == null)
                this.encryptedKeyXPath = new ByteBuffer2();
            if (this.xml == null)
                this.xml = new ByteBuffer2();
            if (this.encryptionAlgorithm == null)
                this.encryptionAlgorithm = new ByteBuffer2();
            if (this.rsaHashAlgorithm == null)
                this.rsaHashAlgorithm = new ByteBuffer2();
            if (this.mgf1HashAlgorithm == null)
                this.mgf1HashAlgorithm = new ByteBuffer2();
            if (this.oaepParams == null)
                this.oaepParams = new ByteBuffer2();

            // Only recipientCert is dropped. encryptionKey, useOaep and alternateMode keep their
            // values across a reset.
            this.recipientCert = null;

            // Defaults after a reset: TripleDesName for encryption and "SHA1" for both OAEP
            // hashes. Key name, EncryptedKey XPath, OAEP parameters and the symmetric key are left
            // empty.
            this.encryptionAlgorithm.SetText(XmlAlgorithmMapper.TripleDesName);
            this.encryptedKeyXml.Clear();
            this.encryptedDataXml.Clear();
            this.encryptedKeyXPaths.Clear();
            this.encryptedKeys.Clear();
            this.rsaHashAlgorithm.SetText("SHA1");
            this.mgf1HashAlgorithm.SetText("SHA1");
            this.oaepParams.Reset();

            this.encryptedDataModels.Clear();
            this.elements.Clear();
            this.encryptedDataItems.Clear();
            this.encryptedKeyItems.Clear();
            this.symmetricKey.Reset();
            this.keyName.Reset();
            this.encryptedKeyXPath.Reset();
            this.xml.Reset();

            this.SetMatchMode(2);
        }

        /// <summary>
        /// Finds and parses the EncryptedData and EncryptedKey elements of an XML document.
        /// </summary>
        private void ParseEncryptedElements()
        {
            // The finder copies this object's settings and fills both XML string lists from the
            // input document.
            EncryptedElementFinder finder = new EncryptedElementFinder();

            this.ReportProgress(5);
            this.ReportStep(20);
            finder.SetTracer(this.GetTracer());
            finder.CopySettingsFrom(this);
            finder.FindElements(this.encryptedDataXml, this.encryptedKeyXml);

            // At least one EncryptedData is required; EncryptedKey elements are optional.
            if (this.encryptedDataXml.Size() == 0)
            {
                throw new CodedException(609, "Required element \"<EncryptedData>\" is missing.");
            }

            // The parsed lists are cleared so that items from an earlier run are not decrypted
            // again.
            this.encryptedDataItems.Clear();
            this.encryptedKeyItems.Clear();

            this.ReportProgress(25);
            this.ReportStep(40);

            int dataIndex;
            for (dataIndex = 0; dataIndex < this.encryptedDataXml.Size(); dataIndex++)
            {
                EncryptedType newItem = new EncryptedType();

                this.encryptedDataItems.Add(newItem);
                EncryptedType item = (EncryptedType)this.encryptedDataItems.Get(this.encryptedDataItems.Size() - 1);

                // Progress is split evenly across items using integer arithmetic. For 4 items the
                // spans are 0-3, 3-7, 7-11 and 11-15. The loop runs only when the list is
                // non-empty, so the division never has a zero divisor.
                int start = 15 * dataIndex / this.encryptedDataXml.Size();
                int end = 15 * (dataIndex + 1) / this.encryptedDataXml.Size();

                this.RecordSpan(start, 0);
                // The second argument is false for EncryptedData and true for EncryptedKey,
                // matching the IsEncryptedKey flag the writer uses.
                item.ReadXml(this.encryptedDataXml.Get(dataIndex), false);
                this.RecordSpan(end, 0);
            }

            this.ReportProgress(45);
            this.ReportStep(55);

            int keyIndex;
            for (keyIndex = 0; keyIndex < this.encryptedKeyXml.Size(); keyIndex++)
            {
                EncryptedType newItem = new EncryptedType();

                this.encryptedKeyItems.Add(newItem);
                EncryptedType item = (EncryptedType)this.encryptedKeyItems.Get(this.encryptedKeyItems.Size() - 1);

                // The same split over a range of 10: 2 keys give spans 0-5 and 5-10.
                int start = 10 * keyIndex / this.encryptedKeyXml.Size();
                int end = 10 * (keyIndex + 1) / this.encryptedKeyXml.Size();

                this.RecordSpan(start, 0);
                item.ReadXml(this.encryptedKeyXml.Get(keyIndex), true);
                this.RecordSpan(end, 0);
            }
        }

        /// <summary>
        /// Encrypts an XML document.
        /// </summary>
        private void EncryptElements()
        {
            EncryptedDataWriter writer = new EncryptedDataWriter();

            this.oU(5);
            this.oR(70);

            writer.SetTracer(this.GetTracer());
            writer.CopySettingsFrom(this);
            writer.GetReferenceKindIndex(this.xml.GetText());
            // The writer's setter names are swapped relative to its fields. SetOaepHash fills its
            // MGF1 field and SetMgf1Hash its RSA field, so this pairing puts each value in the
            // matching field.
            writer.SetOaepHash(this.mgf1HashAlgorithm.GetText());
            writer.SetMgf1Hash(this.rsaHashAlgorithm.GetText());
            writer.SetOaepParams(this.oaepParams.GetText());

            // This object is passed as the writer's sink. The writer clears and then fills
            // encryptedKeys and encryptedKeyXPaths in step with each other, so both lists have the
            // same length.
            writer.Generate(this, this.elements, this.symmetricKey, this.encryptionKey, this.encryptedKeys, this.encryptedKeyXPaths);
        }

        /// <summary>
        /// Adds encrypted session keys to the encrypted XML document.
        /// </summary>
        private void InsertEncryptedKeys()
        {
            EncryptedKeyInserter inserter = new EncryptedKeyInserter();

            this.oU(75);
            this.oR(95);

            this.eW(true);

            inserter.SetTracer(this.GetTracer());
            // The inserter reads the document from the path in this.xml, so this must run before
            // EncryptXml's finally block resets that buffer.
            inserter.SetDocumentPath(this.xml.GetText());
            // The inserter takes each key from the list position of its XPath in the parallel list
            // and forwards its output through this object.
            inserter.Insert(this, this.encryptedKeys, this.encryptedKeyXPaths);
        }

        /// <summary>
        /// Decrypts the parsed encrypted data of the XML document.
        /// </summary>
        private void DecryptEncryptedData()
        {
            EncryptedDataDecryptor decryptor = new EncryptedDataDecryptor();

            this.ReportProgress(60);
            this.ReportStep(95);

            this.eW(true);

            decryptor.SetTracer(this.GetTracer());
            decryptor.CopySettingsFrom(this);
            // The decryptor gets the symmetric key and recipientCert as they are set now; either
            // one may be empty or null.
            decryptor.Decrypt(this, this.encryptedDataItems, this.encryptedKeyItems, this.symmetricKey, this.recipientCert);
        }

        /// <summary>
        /// Sets or retrieves the value of the specified property.
        /// </summary>
        /// <param name="request">Property request; valid names: KeyName, UseOAEP, EncryptedKeyXPath, RSAHashAlgorithm, OAEPRSAHashAlgorithm, MGF1HashAlgorithm,
        /// OAEPMGF1HashAlgorithm, OAEPParams</param>
        /// <option name="KeyName" get="true" set="true">
        /// <para>Name of the key.</para>
        /// </option>
        /// <option name="UseOAEP" get="true" set="true">
        /// <para>Indicates if OAEP padding method should be used.</para>
        /// </option>
        /// <option name="EncryptedKeyXPath" get="true" set="true">
        /// <para>XPath of the EncryptedKey elements.</para>
        /// </option>
        /// <option name="RSAHashAlgorithm" get="true" set="true">
        /// <para>RSA hash algorithm, used if OAEP is used.</para>
        /// </option>
        /// <option name="MGF1HashAlgorithm" get="true" set="true">
        /// <para>MGF1 algorithm, used if OAEP is used.</para>
        /// </option>
        /// <option name="OAEPParams" get="true" set="true">
        /// <para>OAEPParams element value.</para>
        /// </option>
        /// <returns>Specified property value.</returns>
        protected internal override string HandleParameter(ConfigRequest request)
        {
            // Each branch returns the value on a read. On a write it stores the value and falls
            // through to return "". Names not listed here go to the base class.
            if (request.IsNamed("KeyName"))
            {
                if (request.IsRead())
                    return this.GetKeyName();

                this.OnKeyName(request.GetRawValue());
            }
            else if (request.IsNamed("UseOAEP"))
            {
                // A read returns the bool's ToString text, "True" or "False".
                if (request.IsRead())
                    return this.ShouldUseOaep().ToString() ?? "";

                this.OnOaepMode(request.GetBool());
            }
            else if (request.IsNamed("EncryptedKeyXPath"))
            {
                if (request.IsRead())
                    return this.encryptedKeyXPath.GetText();

                // This writes the same field that OnDigestAlgorithm and GetDigestAlgorithm use.
                this.encryptedKeyXPath.SetText(request.GetRawValue());
            }
            else if (request.IsNamed("RSAHashAlgorithm") || request.IsNamed("OAEPRSAHashAlgorithm"))
            {
                // Two property names map to each OAEP hash setting, so "RSAHashAlgorithm" and
                // "OAEPRSAHashAlgorithm" read and write the same value.
                if (request.IsRead())
                    return this.GetRsaHashAlgorithm() ?? "";

                this.SetRsaHashAlgorithm(request.GetValue());
            }
            else if (request.IsNamed("MGF1HashAlgorithm") || request.IsNamed("OAEPMGF1HashAlgorithm"))
            {
                if (request.IsRead())
                    return this.GetMgf1HashAlgorithm() ?? "";

                this.SetMgf1HashAlgorithm(request.GetValue());
            }
            else if (request.IsNamed("OAEPParams"))
            {
                if (request.IsRead())
                    return this.GetOaepParams() ?? "";

                this.SetOaepParams(request.GetValue());
            }
            else
                return base.HandleParameter(request);

            // Every handled write ends here with an empty string.
            return "";
        }
    }
}
