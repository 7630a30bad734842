using System;

namespace App.Messaging
{
    /// <summary>
    /// Class for adding EncryptedKey elements to the XML tree.
    /// </summary>
    internal sealed class EncryptedKeyInserter : XmlNamespaceWriter
    {
        /// <summary>
        /// DecryptionEventSink object for setting the event call back listener to receive events of the class.
        /// </summary>
        private DecryptionEventSink eventSink;
        /// <summary>
        /// List of the encrypted keys (EncryptedKey elements).
        /// </summary>
        private StringList encryptedKeys;
        /// <summary>
        /// List of XPath queries indicating the locations where the encrypted keys should be added.
        /// </summary>
        private StringList xPaths;

        /// <summary>
        /// StringBuilder for storing the processed XML.
        /// </summary>
        private ByteBuffer2 output = new ByteBuffer2();

        /// <summary>
        /// Constructs the EncryptedKeyInserter object.
        /// </summary>
        public EncryptedKeyInserter() : base(null, new object())
        {
        }

        /// <summary>
        /// Starts inserting the EncryptedKeys to an existing document.
        /// </summary>
        /// <param name="sink">DecryptionEventSink object to handle the event calls.</param>
        /// <param name="keys">List of EncryptedKeys to add.</param>
        /// <param name="keyXPaths">List of the XPaths to locations where encrypted keys should be inserted.</param>
        public void Insert(DecryptionEventSink sink, StringList keys, StringList keyXPaths)
        {
            this.eventSink = sink;
            this.encryptedKeys = keys;
            this.xPaths = keyXPaths;

            ByteBuffer2 joined = new ByteBuffer2();

            int index;
            for (index = 0; index < this.xPaths.Size(); index++)
            {
                if (joined.CountBytes() > 0)
                    joined.AppendString(",");

                joined.AppendString(this.xPaths.Get(index));
            }


            this.DeleteFileSafely(joined.GetText());
            this.SetMatchMode(2);

            this.output.Reset();

            this.TraceDebug(this.FormatWithArg("Starting to insert EncryptedKeys. XPaths: {0}.", joined.GetText()));

            this.RecordSpan(0, 0);

            this.ProcessSource();

            this.RecordSpan(100, 0);

            this.TraceDebug("EncryptedData generated.");

            this.ReportOutput();
        }

        /// <summary>
        /// Executes the event of the updated XML.
        /// </summary>
        private void ReportOutput()
        {
            this.TraceError("Encrypted XML with encrypted keys:");
            this.TraceError(this.output.GetText());
            this.output.Reset();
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
            base.DispatchBase(type, name, ns, value, attributes);

            if (this.xPaths.IndexOf("/") != -1)
            {
                if (type == 2 && this.GetStringProcessingMode() == 1)
                {
                    string key = this.encryptedKeys.Get(this.xPaths.IndexOf("/"));
                    this.TraceDebug(this.FormatWithArg("Inserting EncryptedKey at XPath \"/\", content: {0}.", key));

                    this.ForwardEvent(0, key);
                }
            }
            else
            {
                if (type == 2 && this.GetTopFrame().IsEnabled())
                {
                    string key = this.encryptedKeys.Get(this.xPaths.IndexOf(this.GetMatchedNamespace()));
                    this.TraceDebug(this.FormatWithTwoArgs("Inserting EncryptedKey at XPath \"{0}\", content: {1}.", this.GetMatchedNamespace(), key));
                    this.ForwardEvent(0, key);
                }
            }
        }

        /// <summary>
        /// Verifies that all EncryptedKeys are added.
        /// </summary>
        protected internal override void FinishDocument2()
        {
            base.FinishDocument2();
            this.eventSink.FinishDocument2();
        }

        /// <summary>
        /// Stores the processed XML elements.
        /// </summary>
        /// <param name="eventType">Event called.</param>
        /// <param name="content">Output content.</param>
        protected internal override void ForwardEvent(int eventType, string content)
        {
            if (this.GetTracer() != null && this.GetTracer().aY() == 3)
            {
                this.output.AppendString(content);
            }

            this.eventSink.ForwardEvent(eventType, content);
        }
    }
}
