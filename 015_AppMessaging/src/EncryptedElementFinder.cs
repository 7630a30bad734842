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

        public void FindElements(StringList dataList, StringList keyList)
        {
            this.TraceDebug("Finding all <EncryptedData> and <EncryptedKey> elements.");
            dataXml.u();
            this.keyXml.u();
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
            this.SeekAndProcess(StringUtil2.GetUtf8Bytes(text).Length, 0);
            if (eventType == 2)
            {
                if (IsNamespaceMatch(name, "EncryptedData", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedData = false;
                    dataXml.w(text);
                    foundData.Append(dataXml.B());
                    dataXml.u();
                    return;
                }
                if (IsNamespaceMatch(name, "EncryptedKey", XmlAlgorithmMapper.XmlEncNamespace))
                {
                    inEncryptedKey = false;
                    this.keyXml.w(text);
                    foundKeys.Append(this.keyXml.B());
                    this.keyXml.u();
                    if (inEncryptedData)
                    {
                        dataXml.w(text);
                    }

                    return;
                }
            }

            if (eventType == 1)
            {
                bool isData = IsNamespaceMatch(name, "EncryptedData", XmlAlgorithmMapper.XmlEncNamespace);
                bool isKey = IsNamespaceMatch(name, "EncryptedKey", XmlAlgorithmMapper.XmlEncNamespace);
                if (isData)
                {
                    inEncryptedData = true;
                    dataXml.w(text);
                }

                if (isKey)
                {
                    inEncryptedKey = true;
                    this.keyXml.w(text);
                    if (inEncryptedData)
                    {
                        dataXml.w(text);
                    }
                }

                if (isData || isKey)
                {
                    return;
                }
            }

            NamespaceScope frame = this.GetTopFrame();
            string elementName = frame == null ? "" : frame.GetElementName();
            bool isCipherValue = inEncryptedData && !inEncryptedKey && eventType == 0 && IsNamespaceMatch(elementName, "CipherValue", XmlAlgorithmMapper.XmlEncNamespace);
            if (inEncryptedData && !isCipherValue)
            {
                dataXml.w(text);
            }

            if (inEncryptedKey)
            {
                this.keyXml.w(text);
            }
        }
    }
}
