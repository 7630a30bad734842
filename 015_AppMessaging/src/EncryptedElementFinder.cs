/*
 * Walks the parsed document and collects the markup of every EncryptedData and EncryptedKey
 * element as a string. FindElements then copies these strings into the caller's lists and traces
 * them. DispatchBase appends each event's text to the buffer of whichever of these elements is
 * open, and stores that buffer when the element's end tag arrives.
 */
namespace App.Messaging
{
    internal sealed class EncryptedElementFinder : XmlNamespaceWriter
    {
        private bool inEncryptedData;
        private bool inEncryptedKey;
        private StringList foundData = new StringList();
        private StringList foundKeys = new StringList();
        private ByteBuffer2 dataXml = new ByteBuffer2();
        private ByteBuffer2 keyXml = new ByteBuffer2();
        public EncryptedElementFinder() : base(null, new object())
        {
        }

        /// <summary>
        /// Both output lists are cleared first, so empty lists afterwards mean no such elements
        /// were found.
        /// </summary>
        public void FindElements(StringList dataList, StringList keyList)
        {
            this.TraceDebug("Finding all <EncryptedData> and <EncryptedKey> elements.");
            dataXml.Reset();
            this.keyXml.Reset();
            foundData.Clear();
            foundKeys.Clear();
            inEncryptedData = false;
            inEncryptedKey = false;
            dataList.Clear();
            keyList.Clear();
            this.RecordSpan(0, 0);
            ProcessSource();
            this.RecordSpan(100, 0);
            this.TraceDebug(this.FormatIntWith("Found {0} <EncryptedData> elements.", foundData.Size()));
            for (int i = 0; i < foundData.Size(); i++)
            {
                dataList.Append(foundData.Get(i));
                this.TraceDebug(this.FormatIntWith("Encrypted Data {0}:", i));
                this.TraceDebug(foundData.Get(i));
            }

            this.TraceDebug(this.FormatIntWith("Found {0} <EncryptedKey> elements.", foundKeys.Size()));
            for (int i = 0; i < foundKeys.Size(); i++)
            {
                keyList.Append(foundKeys.Get(i));
                this.TraceDebug(this.FormatIntWith("Encrypted Key {0}:", i));
                this.TraceDebug(foundKeys.Get(i));
            }

            this.TraceDebug("Finished finding all <EncryptedData> and <EncryptedKey> elements.");
        }

        protected internal override void DispatchBase(int eventType, string text, string prefix, string name, string namespaceUri)
        {
            // SeekAndProcess is called with the UTF-8 byte length of every event's text, before
            // any of the early returns below.
            this.SeekAndProcess(StringUtil2.GetUtf8Bytes(text).Length, 0);
            if (eventType == 2)
            {
                if (IsNamespaceMatch(name, "EncryptedData", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedData = false;
                    dataXml.AppendString(text);
                    foundData.Append(dataXml.GetText());
                    dataXml.Reset();
                    return;
                }
                // An EncryptedKey nested in an EncryptedData is recorded on its own and also stays
                // inside the markup of the enclosing data element.
                if (IsNamespaceMatch(name, "EncryptedKey", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedKey = false;
                    this.keyXml.AppendString(text);
                    foundKeys.Append(this.keyXml.GetText());
                    this.keyXml.Reset();
                    if (inEncryptedData)
                    {
                        dataXml.AppendString(text);
                    }

                    return;
                }
            }

            if (eventType == 1)
            {
                // Start tags of these two elements are appended here and the method returns, so
                // the general appends below do not add them a second time.
                bool isData = IsNamespaceMatch(name, "EncryptedData", XmlAlgorithmMapper.XmlEncNamespace);
                bool isKey = IsNamespaceMatch(name, "EncryptedKey", XmlAlgorithmMapper.XmlEncNamespace);
                if (isData)
                {
                    inEncryptedData = true;
                    dataXml.AppendString(text);
                }

                if (isKey)
                {
                    inEncryptedKey = true;
                    this.keyXml.AppendString(text);
                    if (inEncryptedData)
                    {
                        dataXml.AppendString(text);
                    }
                }

                if (isData || isKey)
                {
                    return;
                }
            }

            // The top frame gives the enclosing element name for text events; with no frame, the
            // name is empty.
            NamespaceScope frame = this.GetTopFrame();
            string elementName = frame == null ? "" : frame.GetElementName();
            // Text directly inside the EncryptedData's own CipherValue is left out of the data
            // markup. A nested key's cipher value is kept in both buffers.
            bool isCipherValue = inEncryptedData && !inEncryptedKey && eventType == 0 && IsNamespaceMatch(elementName, "CipherValue", XmlAlgorithmMapper.XmlEncNamespace);
            if (inEncryptedData && !isCipherValue)
            {
                dataXml.AppendString(text);
            }

            if (inEncryptedKey)
            {
                this.keyXml.AppendString(text);
            }
        }
    }
}
