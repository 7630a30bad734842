/*
 * Assembles a MIME message from a body-text part and a list of attachments, runs its transfer, and
 * passes progress and status events on to an owning mail client. Part 0 of the multipart holds the
 * body text set by SetBodyText. BuildMessage appends the attachments, writes the encoded result to
 * a temporary file, and sets the message text and source path that the base class works from. The
 * prepared flag locks the body and attachments from the build until Run's cleanup, and state marks
 * an asynchronous run in progress under syncRoot.
 */
using System;

namespace App.Messaging
{
    internal sealed class MessageBuilder : HtmlParserBase
    {
        internal const int ModeBlocking = 0;
        internal const int ModeAsync = 1;

        /// <summary>
        /// Set only when the parent is a MailClientBase; otherwise the event overrides forward
        /// nothing.
        /// </summary>
        private MailClientBase client;
        /// <summary>
        /// 0 when idle and ModeAsync while Run is working; guarded by syncRoot.
        /// </summary>
        private int state;
        private MultipartMessage multipart;
        /// <summary>
        /// True from BuildMessage until Run's finally block. While it is set,
        /// AddAttachment(string), SetBodyText and BuildMessage throw code 166.
        /// </summary>
        private bool prepared;
        private FileHandle tempFile;
        private string bodyText = "";
        private ObjectList attachments = new ObjectList();

        /// <summary>
        /// Passed to SetPartKind for the body part, except when the charset is ISO-2022-JP.
        /// </summary>
        private int textEncoding = 1;
        private bool encodeNames;

        public MessageBuilder(object pParent, object pLock) : base(pParent, pLock)
        {
            if (pParent is MailClientBase)
            {
                client = (MailClientBase)pParent;
            }
            Initialize();
        }

        private void Initialize()
        {
            state = 0;
            bodyText = "";
            prepared = false;
            tempFile = null;
            attachments = new ObjectList();
            textEncoding = 1;
            encodeNames = false;
            // Part 0 is added here as the empty body part; a failure to add it is ignored.
            multipart = new MultipartMessage(null, syncRoot);
            multipart.SetMaxParts(1000);
            try
            {
                multipart.GetParts().Add(new MimePart());
            }
            catch (CodedException)
            {
            }
        }

        public override void Reinitialize()
        {
            Initialize();
        }

        public override void Dispose(bool pDisposing)
        {
            if (multipart != null)
            {
                multipart.Dispose();
            }
            base.Dispose(pDisposing);
        }

        protected internal override string GetContentText(ConfigRequest pConfig)
        {
            // Property get and set: a read returns the current value as text, a write stores the
            // value and returns "". Names not matched here go to the base class.
            if (pConfig.IsProperty("MessageTextEncoding"))
            {
                if (pConfig.IsRead())
                {
                    return textEncoding.ToString();
                }
                textEncoding = pConfig.GetIntValue();
            }
            else if (pConfig.IsProperty("OverrideFilename"))
            {
                if (pConfig.IsRead())
                {
                    return GetEncodeNames().ToString();
                }
                SetEncodeNames(pConfig.GetBoolValue());
            }
            else if (pConfig.IsProperty("AttachmentType"))
            {
                // Attachment properties use the request's index directly into the attachment list.
                int index = pConfig.GetIndex();
                if (pConfig.IsRead())
                {
                    return ((AttachmentPart)attachments.ElementAt(index)).GetContentType();
                }
                ((AttachmentPart)attachments.ElementAt(index)).SetContentType(pConfig.GetStringValue());
            }
            else if (pConfig.IsProperty("AttachmentEncoding"))
            {
                int index = pConfig.GetIndex();
                if (pConfig.IsRead())
                {
                    return ((AttachmentPart)attachments.ElementAt(index)).GetEncodingIndex().ToString();
                }
                ((AttachmentPart)attachments.ElementAt(index)).SetEncodingIndex(pConfig.GetIntValue());
            }
            else
            {
                return base.GetContentText(pConfig);
            }
            return "";
        }

        public void AddAttachment(string pFileName)
        {
            if (prepared)
            {
                throw new CodedException(166, "Busy performing current action.");
            }
            AddAttachment(new AttachmentPart(pFileName, "", null, ""));
        }

        public override void Start()
        {
            // Start runs in ModeAsync, and Send runs in ModeBlocking.
            Run(ModeAsync);
        }

        public void Send()
        {
            Run(ModeBlocking);
        }

        public bool IsIdle()
        {
            return state == 0;
        }

        public int GetStatus()
        {
            return state;
        }

        protected internal override void ResetCollections()
        {
            if (attachments != null)
            {
                attachments.Clear();
            }
            base.ResetCollections();
        }

        /// <summary>
        /// Always true, so PrepareMessage always builds through a temporary file.
        /// </summary>
        protected internal bool ShouldEncode()
        {
            return true;
        }

        protected internal void PrepareMessage()
        {
            // Builds only once per run; Run's finally block clears prepared for the next run.
            if (!prepared)
            {
                BuildMessage(ShouldEncode());
            }
        }

        public void SetBoundary(string pBoundary)
        {
            multipart.SetBoundary(pBoundary);
        }

        private void BuildMessage(bool pUploadAsFile)
        {
            if (prepared)
            {
                throw new CodedException(166, "Busy performing current action.");
            }
            // RemovePartAt(1) cuts the part list to its first part, so one call drops every old
            // attachment.
            if (multipart.GetParts().Size() > 1)
            {
                multipart.RemovePartAt(1);
            }
            ObjectList list = multipart.GetParts();
            // The attachment objects themselves are added to the part list. With encodeNames set,
            // each one's file name is first replaced by its GetName value.
            for (int i = 0; i < GetAttachmentCount(); i++)
            {
                AttachmentPart attachment = (AttachmentPart)attachments.ElementAt(i);
                if (encodeNames)
                {
                    attachment.SetFileName(attachment.GetName());
                }
                list.Add(attachment);
            }

            if (GetAttachmentCount() > 0)
            {
                if (pUploadAsFile)
                {
                    // The encoded multipart goes to a temporary file, and the message text becomes
                    // only a MIME preamble with that file as the source path; Run deletes the file
                    // afterwards.
                    tempFile = FileHandle.CreateTempFile("ipw", "tmp");
                    multipart.SetPartBytes(StringUtil2.GetLatin1Bytes(tempFile.GetPath()));
                    multipart.RunAction(3);
                    bodyText = multipart.GetBodyText();

                    SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
                    SetSourceFilePath(tempFile.GetPath());
                }
                else
                {
                    // In-memory path: the message text is the preamble followed by the encoded
                    // parts, decoded with the current charset.
                    multipart.WriteToBytes();
                    bodyText = multipart.GetBodyText();

                    SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n" + StringUtil2.GetString(multipart.GetPartBytes(), ArticleFormatter.GetCharset()));
                }
            }
            else
            {
                // With no attachments the message text is just the body part's text, and no source
                // file is used.
                bodyText = "";
                SetMessageText(GetMessageText());
                SetSourceFilePath("");
            }
            prepared = true;
        }

        private void Run(int pMode)
        {
            // Blocking mode only calls CloseSocketOverride and returns; no state change,
            // preparation or transfer happens in this method.
            if (pMode == ModeBlocking)
            {
                CloseSocketOverride();
                return;
            }
            if (pMode != ModeAsync)
            {
                return;
            }
            lock (syncRoot)
            {
                // Only one asynchronous run at a time: while state is non-zero a second call
                // throws code 166.
                if (state != 0)
                {
                    throw new CodedException(166, "Busy performing current action.");
                }
                // CheckReady runs under the lock before state is claimed, so if it throws, state
                // stays 0.
                CheckReady();
                state = pMode;
            }

            try
            {
                // PrepareMessage is inside the try, so a failed build still clears prepared,
                // removes the temp file and resets state.
                PrepareMessage();
                RunTransfer(3);
            }
            finally
            {
                prepared = false;
                if (tempFile != null)
                {
                    try
                    {
                        tempFile.Delete();
                    }
                    catch (Exception)
                    {
                        // Failing to delete the temp file only raises a warning with code 304; the
                        // result of the run is unchanged.
                        ReportWarning(new CodedException(304, "Could not delete temporary file \"" + tempFile.GetFileName() + "\"."));
                    }
                    tempFile = null;
                }
                lock (syncRoot)
                {
                    state = 0;
                }
            }
        }

        public override string GetContents()
        {
            // bodyText is taken from the multipart during BuildMessage and is empty when there
            // were no attachments.
            return base.GetContents() + bodyText;
        }

        public AttachmentPart GetAttachment(int pAttachment)
        {
            EnsureAttachment(pAttachment);
            return (AttachmentPart)attachments.Get(pAttachment);
        }

        internal void EnsureAttachment(int pAttachment)
        {
            // The valid range is 0 to count minus 1, otherwise code 202. A null slot at a valid
            // index is filled by inserting a new AttachmentPart there.
            if (pAttachment < 0 || pAttachment >= attachments.Size())
            {
                throw new CodedException(202, "Invalid FileAttachmentIndex.");
            }
            if (attachments.Get(pAttachment) == null)
            {
                attachments.Insert(new AttachmentPart(), pAttachment);
            }
        }

        public ObjectList GetAttachments()
        {
            return attachments;
        }

        public int GetAttachmentCount()
        {
            return attachments.Size();
        }

        public bool GetEncodeNames()
        {
            return encodeNames;
        }

        public void SetEncodeNames(bool pEncodeNames)
        {
            encodeNames = pEncodeNames;
        }

        public void AddAttachment(AttachmentPart pAttachment)
        {
            attachments.Add(pAttachment);
        }

        public void RemoveAttachment(int pAttachment)
        {
            attachments.RemoveItem(pAttachment);
        }

        public string GetMessageText()
        {
            try
            {
                // Decodes part 0's bytes with the current charset; a CodedException gives "".
                return StringUtil2.GetString(multipart.GetPartBytesAt(0), ArticleFormatter.GetCharset());
            }
            catch (CodedException)
            {
                return "";
            }
        }

        public void SetBodyText(string pBodyText)
        {
            if (prepared)
            {
                throw new CodedException(166, "Busy performing current action.");
            }
            // ISO-2022-JP forces part kind 0 and always writes the charset parameter. Other
            // charsets use textEncoding and add the parameter only when the charset name is
            // non-empty.
            if (StringUtil2.EqualsIgnoreCase("ISO-2022-JP", ArticleFormatter.GetCharset()))
            {
                multipart.SetPartKind(0, 0);
                multipart.SetPartContentEncoding(0, "charset=\"" + ArticleFormatter.GetCharset() + "\"");
            }
            else
            {
                if (ArticleFormatter.GetCharset().Length > 0)
                {
                    multipart.SetPartContentEncoding(0, "charset=\"" + ArticleFormatter.GetCharset() + "\"");
                }
                multipart.SetPartKind(0, textEncoding);
            }
            multipart.SetPartContentType(0, "text/plain");
            // A null body stores EmptyBytes; otherwise the text is encoded with
            // ArticleFormatter.EncodeText.
            multipart.SetPartBodyBytes(0, pBodyText == null ? AuthenticatorSettings.EmptyBytes : ArticleFormatter.EncodeText(pBodyText));
        }

        public override void OnDeliverSm(string pFileName, int pFileType, string pTransferEncoding, string pFileAddress)
        {
            if (client != null)
            {
                client.OnDebugLog(pFileName, pFileType, pTransferEncoding);
            }
        }

        public override void OnStatusText(int pAttachment, string pFileName)
        {
            if (client != null)
            {
                client.OnCommandFailed(pAttachment, pFileName);
            }
        }

        public override void OnProgressStep(int pAttachment)
        {
            if (client != null)
            {
                client.OnMessageCount(pAttachment);
            }
        }

        public override void OnChunk(int pAttachment, long pNow, byte[] pSubPacket)
        {
            // The chunk is stored before forwarding, and progress comes from the tracker for that
            // attachment index.
            lastChunk = pSubPacket;
            if (client != null)
            {
                client.OnDataTransferred(pAttachment, pNow, progressTrackers[pAttachment].GetProgress(pNow));
            }
        }

        public override void OnFinished(int pAttachment)
        {
            if (client != null)
            {
                client.OnProgress(pAttachment);
            }
        }

        public override void OnStatus(int pAttachment, string pFileName)
        {
            if (client != null)
            {
                client.OnServerResponse(pAttachment, pFileName);
            }
        }
    }
}
