/*
 * Runs an IMAP client session on top of TransferConnection. Public methods store their inputs in
 * fields and call StartActionById, which leads into RunAction. RunAction allows one action at a
 * time through currentAction, connects and authenticates on demand, and builds tagged commands
 * through RunCommand and IssueCommand. IssueCommand reads reply lines until the tagged completion
 * and hands each untagged line to a parser chosen by currentAction and subAction. Those parsers
 * fill message fields, the part, info and mailbox lists, header lists and listener events.
 * ReceiveUntilLine joins {n} literals onto their line, and IDLE runs between IsWrapped and GetPort
 * while ProcessBytes forwards lines.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;

namespace App.Messaging {
    /// <summary>
    /// Every operation goes through RunAction one at a time, and most parsed results live in fields
    /// that the next response overwrites, so callers read results before starting another action.
    /// </summary>
    internal sealed class ImapClient : TransferConnection{
        /// <summary>
        /// Codes carried by CodedException or OnStatus. The method bodies throw the literal numbers
        /// rather than these names, so changing a value here does not change what is raised.
        /// </summary>
        public const int ErrorProtocol = 311;
        public const int ErrorBusy = 312;
        public const int ErrorNotIdle = 313;
        public const int ErrorNoMailboxSelected = 314;
        public const int ErrorEmptyMessageSet = 315;
        public const int ErrorPartIdRequired = 317;
        public const int ErrorLocalFileExists = 318;
        /// <summary>
        /// Action ids kept in currentAction and subAction, where 0 means nothing is running.
        /// RunAction and IssueCommand switch on these same numbers as literals, so renumbering one
        /// means editing both switch statements.
        /// </summary>
        private const int ActionNone = 0;
        private const int ActionNoop = 1;
        private const int ActionConnect = 2;
        private const int ActionLogout = 3;
        private const int ActionSelect = 4;
        private const int ActionExamine = 5;
        private const int ActionCreate = 6;
        private const int ActionDelete = 7;
        private const int ActionRename = 8;
        private const int ActionSearch = 9;
        private const int ActionAppend = 10;
        private const int ActionCopy = 11;
        private const int ActionCheck = 12;
        private const int ActionExpunge = 13;
        private const int ActionClose = 14;
        private const int ActionList = 15;
        private const int ActionListSubscribed = 16;
        private const int ActionSubscribe = 17;
        private const int ActionUnsubscribe = 18;
        private const int ActionFetchInfo = 19;
        private const int ActionFetchHeaders = 20;
        private const int ActionFetchText = 21;
        private const int ActionFetchPart = 22;
        private const int ActionSetFlags = 23;
        private const int ActionAddFlags = 24;
        private const int ActionDeleteFlags = 25;
        private const int ActionMove = 26;
        private const int ActionMarkDeleted = 27;
        private const int ActionRawCommand = 28;
        private const int ActionFetchAfterSearch = 29;
        private const int ActionSort = 30;
        private const int ActionGetAcl = 31;
        private const int ActionDeleteAcl = 32;
        private const int ActionSetAcl = 33;
        private const int ActionReserved = 34;
        private const int ActionFetchPartHeaders = 50;
        private const int ActionFetchMimeHeaders = 51;
        private const int ActionIdleCommand = 52;
        private const int ActionIdle = 53;
        private const int ActionCapability = 54;
        /// <summary>
        /// Values of the inherited state field, chosen through SetState. The connect action
        /// switches on them to choose LOGIN or an AUTHENTICATE mechanism, and AuthPlain and
        /// AuthSaslPlain share one path.
        /// </summary>
        public const int AuthLogin = 0;
        public const int AuthCramMd5 = 1;
        public const int AuthNtlm = 2;
        public const int AuthPlain = 3;
        public const int AuthSaslPlain = 4;
        public const int AuthDigestMd5 = 5;
        public const int AuthKerberos = 6;
        public const int AuthXOAuth2 = 7;
        /// <summary>
        /// SSL start modes as returned by GetSslStartMode and matched by number in the connect
        /// action. Automatic mode on the plain port is handled as explicit.
        /// </summary>
        private const int SslAutomatic = 0;
        private const int SslImplicit = 1;
        private const int SslExplicit = 2;
        private const int SslNone = 3;
        /// <summary>
        /// 143 is the plain IMAP port that Reset sets and that the connect action compares against.
        /// 993 is the implicit-TLS port.
        /// </summary>
        internal const int DefaultPort = 143;
        internal const int SecurePort = 993;
        /// <summary>
        /// One-character strings used to detect and add parenthesized lists. ParseBodyPart also
        /// compares OpenParen[0] as a char.
        /// </summary>
        internal const string OpenParen = "(";
        internal const string CloseParen = ")";
        private const int OptionNone = 0;
        private const int OptionFirst = 1;
        private const int OptionSecond = 2;
        /// <summary>
        /// Nonzero while an action runs, which makes other calls fail with 312. ActionIdle stays
        /// set from IsWrapped until GetPort, and RunAction's finally block resets the value to 0.
        /// </summary>
        private int currentAction;
        /// <summary>
        /// Changes how untagged lines are routed. ActionSort sends SORT results into the message
        /// set, and ActionFetchAfterSearch makes FETCH lines seen during a search parse as message
        /// info. RunAction resets it to 0 when an action starts and ends.
        /// </summary>
        private int subAction;
        private int messageCount;
        private string aclUser = "";
        private string aclRights = "";
        private string rawCommand = "";
        /// <summary>
        /// Mailbox name used by SELECT, EXAMINE, CREATE, DELETE, RENAME, APPEND, COPY and the ACL
        /// commands. LIST and LSUB also use it as the name pattern.
        /// </summary>
        private string mailbox = "Inbox";
        private string mailboxFlags = "";
        private string messageContentEncoding = "";
        private string messageCharset = "";
        private string messageContentType = "";
        private string messageDate = "";
        private string messageDeliveryTime = "";
        private string messageFlags = "";
        private string messageFrom = "";
        /// <summary>
        /// -1 stores every header. Any other value caps how many headers are kept, so 0 keeps none.
        /// </summary>
        private int headerLimit = -1;
        private ObjectList messageHeaders = new ObjectList();
        private string messageId = "";
        private string messageInReplyTo = "";
        private string messageNetId = "";
        private string messageReplyTo = "";
        private string messageSender = "";
        /// <summary>
        /// Sequence set passed unchanged to FETCH, STORE and COPY. SetMessageSet clears the stored
        /// encodings whenever the set changes, and a sort can replace it.
        /// </summary>
        private string messageSet = "";
        private string gmailMessageId = "";
        private string gmailThreadId = "";
        private string gmailLabels = "";
        private string messageSubject = "";
        /// <summary>
        /// Holds fetched text when no output stream or file is pending. It also holds the text that
        /// APPEND sends, set through SetMessageText or AppendOutput.
        /// </summary>
        private ByteBuffer4 messageText = new ByteBuffer4();
        /// <summary>
        /// Charset GetDecodedText uses for messageText. Empty means ArticleFormatter's default
        /// conversion.
        /// </summary>
        private string messageTextCharset = "";
        private string newMailboxName = "";
        private string partId = "";
        private string password = "";
        private string mimePartHeaders = "";
        private string searchCriteria = "";
        private string sortCriteria = "";
        private string capabilities = "";
        /// <summary>
        /// The last non-status FETCH line given to ParseFetchResponse, exposed through the
        /// FetchMessageInfoResp setting.
        /// </summary>
        private string lastFetchResponse = "";
        /// <summary>
        /// Items requested by FetchInfo. With the default list, each FETCH reply fills flags,
        /// delivery time, size, envelope and the part list.
        /// </summary>
        private string fetchOptions = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
        private long messageSize;
        private long messageSizeLong;
        private string user = "";
        /// <summary>
        /// Flat list of pairs: an even index holds an alias and the next odd index holds the
        /// charset it maps to. SetCharsetAliases builds it.
        /// </summary>
        private string[] charsetAliases;
        /// <summary>
        /// True when IsWrapped found no connection and opened one itself, so GetPort or a failed
        /// start closes that connection again.
        /// </summary>
        private bool disconnectAfterIdle;
        /// <summary>
        /// Set while a stored FETCH line is replayed, so AddMessageEntry and AddPartEntry record
        /// results without raising listener events.
        /// </summary>
        private bool suppressEvents;
        private int recentCount;
        private bool useUids;
        private bool peekMode;
        private bool mailboxSelected;
        /// <summary>
        /// Untagged SEARCH or SORT line, for example "* SEARCH 2 5 9". Consumers skip its first two
        /// tokens to reach the ids.
        /// </summary>
        private string searchResult;
        private bool overwrite;
        private bool foldHeaders;
        private bool enableIdle;
        private long partStart;
        private long partEnd;
        private bool ignoreEmptyHeaderFields;
        private bool autoDecodeText;
        private bool autoDecodeMime;
        private bool autoDecodeHeaders = true;
        private bool alwaysReturnUids;
        private string uidValidity = "";
        /// <summary>
        /// When true, the search action records bare ids and sends no FETCH per id. The
        /// FetchAfterSearch setting stores its value here inverted.
        /// </summary>
        private bool skipFetchAfterSearch;
        private string authorizationIdentity = "";
        private bool reservedOption;
        private string partEncoding = "";
        private string partCharset = "";
        /// <summary>
        /// Incremented for each command; its hex form is the tag that IssueCommand matches against
        /// the tagged completion line.
        /// </summary>
        private int commandCounter;
        /// <summary>
        /// Limits on stored parts, message infos and mailboxes. -1 is unlimited, 0 stores nothing,
        /// and a positive value caps the list. Listener events still fire for entries that are not
        /// stored.
        /// </summary>
        private int messagePartLimit = -1;
        private int messageInfoLimit = -1;
        private int mailboxLimit = -1;
        private ObjectList recipients = new ObjectList();
        private ObjectList messageParts = new ObjectList();
        private ObjectList messageInfos = new ObjectList();
        private ObjectList mailboxes = new ObjectList();
        /// <summary>
        /// When true, mailbox names go through the codec's modified UTF-7 routines on the way out
        /// and back.
        /// </summary>
        private bool utf7MailboxNames = true;
        private ImapEvents events;
        /// <summary>
        /// Codec shared by quoted-printable decoding and mailbox name conversion. Reset replaces it
        /// with a fresh instance.
        /// </summary>
        private Base64Codec codec = new Base64Codec(null, new Object());
        /// <summary>
        /// Optional date-time added after the flag list in APPEND. Quotes are added when it lacks
        /// them.
        /// </summary>
        private string appendDateTime = "";
        private bool useAttachmentNameParam = true;
        /// <summary>
        /// When storeCommand is empty, flag actions send FLAGS with messageFlags. Otherwise they
        /// send storeCommand with storeFlags.
        /// </summary>
        protected internal string storeCommand = "";
        protected internal string storeFlags = "";
        /// <summary>
        /// When true and output goes to a stream or file, the message or MIME part headers are
        /// written ahead of the fetched text or part.
        /// </summary>
        private bool includeHeaders;

        /// <summary>
        /// The owner becomes the event sink only if it implements ImapEvents, and AttachListener
        /// can replace it later. Reset then puts every field in its default state.
        /// </summary>
        public ImapClient(Object owner, Object listener) : base(owner, listener) {
            if (owner is ImapEvents) {
                events = (ImapEvents) owner;
            }

            Reset();
        }

        /// <summary>
        /// Returns the client to its just-constructed state through Reset.
        /// </summary>
        public override void Reinitialize() {
            Reset();
        }

        /// <summary>
        /// Restores every session, credential, limit and message field, recreates the lists and the
        /// codec, and sets the CRLF line terminator. ReceiveUntilLine switches that terminator off
        /// and on around literal reads and relies on CRLF being the default.
        /// </summary>
        private void Reset() {
            aclUser = "";
            aclRights = "";
            currentAction = 0;
            subAction = 0;
            rawCommand = "";
            mailbox = "Inbox";
            mailboxFlags = "";
            messageContentEncoding = "";
            messageCharset = "";
            messageContentType = "";
            messageCount = 0;
            messageDate = "";
            messageDeliveryTime = "";
            messageFlags = "";
            messageFrom = "";
            headerLimit = -1;
            messageHeaders = new ObjectList();
            messageId = "";
            messageInReplyTo = "";
            messageNetId = "";
            messageReplyTo = "";
            messageSender = "";
            messageSet = "";
            gmailMessageId = "";
            gmailThreadId = "";
            gmailLabels = "";
            messageSize = 0;
            messageSizeLong = 0;
            messageSubject = "";
            messageText = new ByteBuffer4();
            messageTextCharset = "";
            newMailboxName = "";
            partId = "";
            password = "";
            recentCount = 0;
            mimePartHeaders = "";
            searchCriteria = "";
            sortCriteria = "";
            capabilities = "";
            lastFetchResponse = "";
            fetchOptions = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
            enableIdle = false;
            useUids = false;
            peekMode = false;
            user = "";
            searchResult = null;
            mailboxSelected = false;
            overwrite = false;
            foldHeaders = false;
            suppressEvents = false;
            partStart = 0;
            partEnd = 0;
            ignoreEmptyHeaderFields = false;
            autoDecodeMime = false;
            autoDecodeText = false;
            autoDecodeHeaders = true;
            alwaysReturnUids = false;
            uidValidity = "";
            skipFetchAfterSearch = false;
            authorizationIdentity = "";
            reservedOption = false;
            partEncoding = "";
            partCharset = "";
            commandCounter = 0;
            messagePartLimit = -1;
            messageInfoLimit = -1;
            mailboxLimit = -1;
            recipients = new ObjectList();
            messageParts = new ObjectList();
            messageInfos = new ObjectList();
            mailboxes = new ObjectList();
            utf7MailboxNames = true;
            codec = new Base64Codec(null, new Object());
            appendDateTime = "";
            useAttachmentNameParam = true;
            storeCommand = "";
            storeFlags = "";
            includeHeaders = false;
            SetLineTerminator(AuthenticatorSettings.CrLf);
            codec.SetOverwrite(true);

            // A CodedException from setting the default port is swallowed, so Reset itself never
            // fails on it.
            try {
                SetRemotePort(DefaultPort);
            } catch (CodedException) {}

            role = DefaultPort;
        }

        /// <summary>
        /// Takes the listener as the event sink when it implements ImapEvents, then lets the base
        /// class attach it as well.
        /// </summary>
        public override void AttachListener(Object listener) {
            if (listener is ImapEvents) {
                events = (ImapEvents) listener;
            }

            base.AttachListener(listener);
        }

        /// <summary>
        /// Mechanism 6 (AuthKerberos) also sets useSystemSspi before the base class stores the
        /// mechanism that the connect action later switches on.
        /// </summary>
        public override void SetState(int mechanism) {
            if (mechanism == 6) {
                useSystemSspi = true;
            }

            base.SetState(mechanism);
        }

        /// <summary>
        /// After the base class handles the mode, mode 0 clears ArticleFormatter's charset and mode
        /// 1 sets ISO-2022-JP. That charset then governs the string and byte conversions done
        /// through ArticleFormatter here, and other modes leave it unchanged.
        /// </summary>
        public override void XX(int mode) {
            base.XX(mode);
            if (mode == 0) {
                ArticleFormatter.SetCharset(null);
            } else if (mode == 1) {
                ArticleFormatter.SetCharset("ISO-2022-JP");
            }
        }

        /// <summary>
        /// Reads or writes a named setting. A read request returns the current value as text; a
        /// write stores the value and returns "". Names not handled here go to the base class.
        /// Boolean reads come from bool.ToString, so they return "True" or "False".
        /// </summary>
        protected internal override String GetContentText(ConfigRequest request) {
            if (request.IsNamed("AlwaysReturnUIDs")) {
                if (request.IsRead()) {
                    return (alwaysReturnUids).ToString() ?? "";
                }

                alwaysReturnUids = request.GetBool();
            } else if (request.IsNamed("PrivateSimpleSearch")) {
                if (request.IsRead()) {
                    return SimpleSearch();
                }
            } else if (request.IsNamed("FetchOption")) {
                if (request.IsRead()) {
                    return fetchOptions;
                }

                fetchOptions = request.GetRawValue();
            } else if (request.IsNamed("EnableIMAPIDLE")) {
                if (request.IsRead()) {
                    return (enableIdle).ToString() ?? "";
                }

                enableIdle = request.GetBool();
            } else if (request.IsNamed("MessagePartLimit")) {
                if (request.IsRead()) {
                    return (messagePartLimit).ToString();
                }

                messagePartLimit = request.GetInt();
            } else if (request.IsNamed("MessageInfoLimit")) {
                if (request.IsRead()) {
                    return (messageInfoLimit).ToString();
                }

                messageInfoLimit = request.GetInt();
            } else if (request.IsNamed("MailboxLimit")) {
                if (request.IsRead()) {
                    return (mailboxLimit).ToString();
                }

                mailboxLimit = request.GetInt();
            } else if (request.IsNamed("HeaderLimit")) {
                if (request.IsRead()) {
                    return (headerLimit).ToString();
                }

                headerLimit = request.GetInt();
            } else if (request.IsNamed("IgnoreEmptyHeaderFields")) {
                if (request.IsRead()) {
                    return (ignoreEmptyHeaderFields).ToString() ?? "";
                }

                ignoreEmptyHeaderFields = request.GetBool();
            } else if (request.IsNamed("AuthorizationIdentity")) {
                if (request.IsRead()) {
                    return authorizationIdentity ?? "";
                }

                authorizationIdentity = request.GetRawValue();
            } else if (request.IsNamed("AutoDecodeText")) {
                if (request.IsRead()) {
                    return (autoDecodeText).ToString() ?? "";
                }

                autoDecodeText = request.GetBool();
            } else if (request.IsNamed("AutoDecodeHeaders")) {
                if (request.IsRead()) {
                    return (IsAutoDecodeHeaders()).ToString() ?? "";
                }

                SetAutoDecodeHeaders(request.GetBool());
            } else if (request.IsNamed("FetchAfterSearch")) {
                if (request.IsRead()) {
                    return (!skipFetchAfterSearch).ToString() ?? "";
                }

                skipFetchAfterSearch = !request.GetBool();
            } else if (request.IsNamed("MessageSizeLong")) {
                if (request.IsRead()) {
                    return (messageSizeLong).ToString();
                }

                messageSizeLong = request.GetLong();
            } else if (request.IsNamed("FetchMessageMIMEPartHeaders")) {
                if (request.IsRead()) {
                    return "";
                }

                ReadText(request.GetValue());
                return mimePartHeaders;
            } else if (request.IsNamed("UTF7MailboxNames")) {
                if (request.IsRead()) {
                    return (utf7MailboxNames).ToString() ?? "";
                }

                utf7MailboxNames = request.GetBool();
            } else if (request.IsNamed("AppendToMailboxDateTime")) {
                if (request.IsRead()) {
                    return appendDateTime;
                }

                appendDateTime = request.GetRawValue();
            } else if (request.IsNamed("UseAttachmentNameParam")) {
                if (request.IsRead()) {
                    return (useAttachmentNameParam).ToString() ?? "";
                }

                useAttachmentNameParam = request.GetBool();
            } else if (request.IsNamed("AuthMechanism")) {
                if (request.IsRead()) {
                    return (GetState()).ToString();
                }

                SetState(request.GetInt());
            } else if (request.IsNamed("IncludeHeaders")) {
                if (request.IsRead()) {
                    return (includeHeaders).ToString() ?? "";
                }

                includeHeaders = request.GetBool();
            } else if (request.IsNamed("CharsetAlias")) {
                if (request.IsRead()) {
                    return GetCharsetAliases();
                }

                SetCharsetAliases(request.GetRawValue());
            } else if (request.IsNamed("FetchMessageInfoResp")) {
                if (request.IsRead()) {
                    return GetLastFetchResponse();
                }

                LoadFetchInfoResponse(request.GetRawValue());
            } else if (request.IsNamed("MessageHeadersStringFolded")) {
                if (request.IsRead()) {
                    return foldHeaders ? "True" : "False";
                }

                foldHeaders = request.GetBool();
            } else {
                return base.GetContentText(request);
            }

            return "";
        }

        /// <summary>
        /// Starts IMAP IDLE. It requires that no action is running, connects if needed, checks the
        /// CAPABILITY reply for IDLE and selects the mailbox. It then sends IDLE without waiting
        /// for a reply. From then on ProcessBytes forwards each received line to the listener until
        /// GetPort sends DONE.
        /// </summary>
        public void IsWrapped() {
            if (currentAction != 0) {
                throw new CodedException(312, "Busy performing current action.");
            }

            // Records whether a connection already existed, so that only a connection opened by
            // this call is closed afterwards.
            disconnectAfterIdle = !GetSourceAddress();
            try {
                StartActionById(ActionCapability);
                // capabilities holds the untagged CAPABILITY line stored by IssueCommand. A server
                // without IDLE there causes a 311 error before any mailbox is selected.
                if (!capabilities.Contains("IDLE")) {
                    throw new CodedException(311, "The IMAP server does not support IDLE.");
                }

                StartActionById(4);
                // readResponse is false, so the continuation and later untagged lines are handled
                // by ProcessBytes rather than IssueCommand.
                IssueCommand("IDLE", null, null, null, false);

                SetUsePlatformClient(true);
                currentAction = ActionIdle;
            } finally {
                if (currentAction != ActionIdle) {
                    if (GetSourceAddress() && disconnectAfterIdle) {
                        try {
                            ChangeConnection(false, false);
                        } catch (CodedException) {}
                    }
                }
            }
        }

        /// <summary>
        /// Ends IDLE. It returns quietly when nothing runs and throws 311 while another action is
        /// running. Otherwise it sends DONE without reading the tagged reply, stops platform-client
        /// reads and clears the busy state.
        /// </summary>
        public void GetPort() {
            if (currentAction == 0) {
                return;
            }

            if (currentAction != ActionIdle) {
                throw new CodedException(311, "IDLE has not yet started. Please wait and retry the action.");
            }

            IssueCommand("DONE", null, null, null, false);
            SetUsePlatformClient(false);

            currentAction = 0;
            // Closes the connection only when IsWrapped opened it.
            if (disconnectAfterIdle) {
                try {
                    ChangeConnection(false, false);
                } catch (CodedException) {}
            }
        }

        /// <summary>
        /// Appends the current headers and text to mailbox with APPEND (action 10); a mailbox must
        /// be selected.
        /// </summary>
        public void GetContentKeyAlias() {
            StartActionById(10);
        }

        /// <summary>
        /// Sends CHECK (action 12); a mailbox must be selected.
        /// </summary>
        public void GetTimeout2() {
            StartActionById(12);
        }

        /// <summary>
        /// Sends CLOSE (action 14) for the selected mailbox.
        /// </summary>
        public void GetDestinationStream() {
            StartActionById(ActionClose);
        }

        /// <summary>
        /// Runs the connect action: it opens the connection when needed and authenticates with the
        /// chosen mechanism.
        /// </summary>
        public void GetIgnoreExtraChars() {
            StartActionById(2);
        }

        /// <summary>
        /// Copies messageSet to mailbox (action 11). It needs a selected mailbox and a non-empty
        /// set, which is checked after any sort has replaced it.
        /// </summary>
        public void GetEncryptionAlgorithmName() {
            StartActionById(11);
        }

        /// <summary>
        /// Creates mailbox with CREATE (action 6).
        /// </summary>
        public void GetParseFlags() {
            StartActionById(6);
        }

        /// <summary>
        /// Deletes mailbox with DELETE (action 7).
        /// </summary>
        public void GetLevel() {
            StartActionById(7);
        }

        /// <summary>
        /// Adds \Deleted to the messages in messageSet with STORE (action 27). Nothing is expunged
        /// until Expunge or CLOSE.
        /// </summary>
        public void GetHashAlgorithm() {
            StartActionById(ActionMarkDeleted);
        }

        /// <summary>
        /// Removes aclUserName's rights on mailbox with DELETEACL.
        /// </summary>
        public void DeleteAcl(String aclUserName) {
            aclUser = aclUserName;
            StartActionById(ActionDeleteAcl);
        }

        /// <summary>
        /// Sends GETACL for mailbox. Each identifier/rights pair in the untagged reply raises
        /// RaiseFlagEvent.
        /// </summary>
        public void GetAcl() {
            StartActionById(ActionGetAcl);
        }

        /// <summary>
        /// Sends SETACL mailbox user rights, with user and rights joined by one space and sent
        /// unquoted as the second argument.
        /// </summary>
        public void SetAcl(String aclUserName, String rights) {
            aclUser = aclUserName;
            aclRights = rights;
            StartActionById(ActionSetAcl);
        }

        /// <summary>
        /// Runs a search that records ids only and returns the text after the second space of the
        /// untagged reply. For example, "* SEARCH 3 7 12" gives "3 7 12", and a reply with fewer
        /// than two spaces gives "". The finally block restores the flag so later searches fetch
        /// again.
        /// </summary>
        private String SimpleSearch() {
            skipFetchAfterSearch = true;
            try {
                Search(searchCriteria);
                int position = searchResult.IndexOf(" ");
                if (position == -1) {
                    return "";
                }

                position = searchResult.IndexOf(" ", position + 1);
                if (position == -1) {
                    return "";
                }

                return StringUtil2.Substring(searchResult, position + 1);
            } finally {
                skipFetchAfterSearch = false;
            }
        }

        /// <summary>
        /// Sends LOGOUT only when GetSourceAddress() is true, then forces the connection state to
        /// disconnected.
        /// </summary>
        public void Disconnect() {
            StartActionById(3);
        }

        /// <summary>
        /// Opens mailbox read-only with EXAMINE. The counts are reset first and refilled from the
        /// untagged replies.
        /// </summary>
        public void Examine() {
            StartActionById(5);
        }

        /// <summary>
        /// Sends EXPUNGE; the EXPUNGE lines it returns are skipped as status lines.
        /// </summary>
        public void Expunge() {
            StartActionById(13);
        }

        /// <summary>
        /// Fetches the header lines of messageSet into messageHeaders. peekMode chooses
        /// BODY.PEEK[HEADER] instead of RFC822.HEADER.
        /// </summary>
        public void FetchHeaders() {
            StartActionById(ActionFetchHeaders);
        }

        /// <summary>
        /// Clears the charsets left from an earlier message, then fetches fetchOptions for
        /// messageSet. Each FETCH line adds a message info and, with BODYSTRUCTURE, rebuilds the
        /// part list.
        /// </summary>
        public void FetchInfo() {
            messageCharset = "";
            partCharset = "";
            StartActionById(ActionFetchInfo);
        }

        /// <summary>
        /// Fetches one MIME part of messageSet. It refuses to overwrite an existing target file
        /// unless overwrite is set. With autoDecodeMime it first fetches the part's MIME headers to
        /// learn the transfer encoding and charset, can write those headers to the output, then
        /// streams the part. Output streams are closed in the finally block even when a step fails.
        /// </summary>
        public void SendCommand(String partIdValue) {
            if (!overwrite && base.targetFilePath.Length > 0 && new FileHandle(base.targetFilePath).Exists()) {
                throw new CodedException(318, "LocalFile already exists and Overwrite is False.");
            }

            SetPartId(partIdValue);
            // This must run before the part fetch, because WriteTextLine decodes with partEncoding
            // and ParseTextResponse takes the charset from partCharset.
            if (autoDecodeMime) {
                partEncoding = "";
                partCharset = "";
                StartActionById(ActionFetchPartHeaders);
            }

            try {
                // Headers are written first only when output goes to a stream or file, and the
                // file is opened here so they come before the body. A failure to open it is stored
                // as the pending error rather than thrown.
                if (HasPendingData() && includeHeaders) {
                    try {
                        if (base.targetFilePath.Length != 0) {
                            OpenTargetFile(0);
                        }
                    } catch (CodedException ex) {
                        SetPendingError(ex);
                        y(ex);
                    }

                    RunAction(ActionFetchMimeHeaders, partIdValue);
                }

                StartActionById(ActionFetchPart);
            } finally {
                CloseStreams();
            }
        }

        /// <summary>
        /// Fetches the body text of messageSet into the output or messageText. It applies the same
        /// overwrite check and can write the message headers first. Streams are closed in the
        /// finally block.
        /// </summary>
        public void FetchText() {
            if (!overwrite && base.targetFilePath.Length > 0 && new FileHandle(base.targetFilePath).Exists()) {
                throw new CodedException(318, "LocalFile already exists and Overwrite is False.");
            }

            try {
                if (HasPendingData() && includeHeaders) {
                    try {
                        if (base.targetFilePath.Length != 0) {
                            OpenTargetFile(0);
                        }
                    } catch (CodedException ex) {
                        SetPendingError(ex);
                        y(ex);
                    }

                    // Writes the message header lines ahead of the text; ParseHeaderLines sends
                    // them to the open output.
                    StartActionById(ActionFetchHeaders);
                }

                StartActionById(ActionFetchText);
            } finally {
                CloseStreams();
            }
        }

        /// <summary>
        /// Clears the mailbox list and sends LIST "" mailbox, so mailbox acts as the name pattern.
        /// </summary>
        public void ListMailboxes() {
            StartActionById(15);
        }

        /// <summary>
        /// Sends LSUB with mailbox as the pattern. Results are added to the same mailbox list,
        /// which is not cleared first.
        /// </summary>
        public void ListSubscribed() {
            StartActionById(16);
        }

        /// <summary>
        /// Returns the text as converted by CommandEncoder.NormalizeToLocal.
        /// </summary>
        public String EncodeText(String text) {
            return CommandEncoder.NormalizeToLocal(text);
        }

        /// <summary>
        /// Copies messageSet to mailbox, then marks the source messages \Deleted with STORE. No
        /// EXPUNGE is issued.
        /// </summary>
        public void MoveMessages() {
            StartActionById(ActionMove);
        }

        /// <summary>
        /// Sends NOOP. Any EXISTS, RECENT or FLAGS lines it brings update the mailbox counts
        /// through ParseSelectResponse.
        /// </summary>
        public void Noop() {
            StartActionById(1);
        }

        /// <summary>
        /// Renames mailbox to newName, with both names encoded as mailbox names.
        /// </summary>
        public void RenameMailbox(String newName) {
            newMailboxName = newName;
            StartActionById(8);
        }

        /// <summary>
        /// Replaces the flags of messageSet with STORE FLAGS, or with storeCommand when one is set.
        /// </summary>
        public void SetFlags() {
            StartActionById(ActionSetFlags);
        }

        /// <summary>
        /// Null criteria become "". With sortCriteria set, the search sends SORT instead of SEARCH,
        /// and empty criteria become ALL.
        /// </summary>
        public void Search(String criteria) {
            searchCriteria = criteria != null ? criteria : "";
            StartActionById(9);
        }

        /// <summary>
        /// Selects mailbox read-write; this must happen before the actions that call
        /// RequireSelected.
        /// </summary>
        public void SelectMailbox() {
            StartActionById(4);
        }

        /// <summary>
        /// Replaces messageFlags before the STORE +FLAGS, so the value also stays for later flag
        /// actions and APPEND.
        /// </summary>
        public void AddFlags(String flags) {
            messageFlags = flags;
            StartActionById(ActionAddFlags);
        }

        public void Subscribe() {
            StartActionById(17);
        }

        /// <summary>
        /// Removes flags from messageSet with STORE -FLAGS, or with storeCommand when one is set.
        /// </summary>
        public void DeleteFlags() {
            StartActionById(ActionDeleteFlags);
        }

        /// <summary>
        /// Sends UNSUBSCRIBE for mailbox.
        /// </summary>
        public void Unsubscribe() {
            StartActionById(ActionUnsubscribe);
        }

        /// <summary>
        /// A non-null stream clears the target file path, so fetched output goes only to the
        /// stream.
        /// </summary>
        public void SetOutputStream(ByteStream stream) {
            SetDestinationStream(stream);
            if (base.destinationStream != null) {
                base.targetFilePath = "";
            }
        }

        /// <summary>
        /// Fetches BODY[partIdValue.MIME] into mimePartHeaders and messageHeaders. partIdValue is
        /// not stored in partId.
        /// </summary>
        public void ReadText(String partIdValue) {
            RunAction(ActionFetchMimeHeaders, partIdValue);
        }

        public bool GetPeekHeaders() {
            return peekMode;
        }

        /// <summary>
        /// Sets peekMode. The BODY.PEEK forms used when it is on leave the server's \Seen flag
        /// unchanged, unlike RFC822.HEADER, RFC822.TEXT and BODY[...].
        /// </summary>
        public void SetBindAsTransmitter(bool value) {
            peekMode = value;
        }

        public String GetAuthorizationIdentity() {
            return authorizationIdentity;
        }

        public void SetAuthorizationIdentity(String value) {
            authorizationIdentity = value;
        }

        public int GetCurrentAction3() {
            return currentAction;
        }

        /// <summary>
        /// 1-based start of a partial text or part fetch, where 0 means from the beginning.
        /// RunAction turns it into a 0-based origin.
        /// </summary>
        public void SetPartStart(long value) {
            partStart = value;
        }

        public long GetPartStart() {
            return partStart;
        }

        /// <summary>
        /// End position of a partial fetch. The part actions reject a value below partStart.
        /// </summary>
        public void SetPartEnd(long value) {
            partEnd = value;
        }

        public long GetPartEnd() {
            return partEnd;
        }

        public void SetStoreCommand(String value) {
            storeCommand = value;
        }

        public void SetStoreFlags(String value) {
            storeFlags = value;
        }

        /// <summary>
        /// Sends command verbatim as one tagged command, with null stored as "". When enableIdle is
        /// set and the command is IDLE in any case, action 52 is used instead; it blocks until
        /// another action call sends DONE.
        /// </summary>
        public void SetRawCommand(String command) {
            rawCommand = command != null ? command : "";
            if (enableIdle && StringUtil2.EqualsIgnoreCase(command, "IDLE")) {
                StartActionById(ActionIdleCommand);
            }
            else {
                StartActionById(ActionRawCommand);
            }
        }

        public String GetMailbox() {
            return mailbox;
        }

        public void SetMailbox(String value) {
            mailbox = value != null ? value : "";
        }

        public String GetMailboxFlags() {
            return mailboxFlags;
        }

        /// <summary>
        /// Returns the recipient at index, creating an empty one in a null slot first.
        /// </summary>
        public ObjectReference GetRecipient(int index) {
            EnsureRecipient(index);
            return (ObjectReference) recipients.Get(index);
        }

        /// <summary>
        /// Throws 202 for an index outside 0 to Size-1. A null slot gets a fresh ObjectReference,
        /// so callers never receive null.
        /// </summary>
        internal void EnsureRecipient(int index) {
            if (index < 0 || index >= recipients.Size())
            {
                throw new CodedException(202, "Invalid RecipientIndex.");
            }

            if (recipients.Get(index) == null) {
                recipients.Put(new ObjectReference(), index);
            }
        }

        public ObjectList GetRecipients() {
            return recipients;
        }

        /// <summary>
        /// Joins the display names of recipients with scope 0 (To). GetCcAddresses below uses scope
        /// 1. ParseEnvelope assigns both scopes.
        /// </summary>
        public String GetToAddresses() {
            return AddressListParser.JoinDisplayNames(recipients, 0);
        }

        public String GetCcAddresses() {
            return AddressListParser.JoinDisplayNames(recipients, 1);
        }

        public int GetRecipientCount2() {
            return recipients.Size();
        }

        /// <summary>
        /// Negative counts are ignored. A smaller count truncates the list and a larger one pads it
        /// with empty references; for example, going from 2 to 4 adds two.
        /// </summary>
        public void SetRecipientCount(int count) {
            if (count >= 0) {
                if (count <= recipients.Size()) {
                    recipients.SetCount(count);
                }
                else {
                    for (int index = recipients.Size(); index < count; ++index) {
                        recipients.Add(new ObjectReference());
                    }
                }
            }
        }

        public ObjectList GetMessageInfos() {
            return messageInfos;
        }

        public int GetMessageInfoCount() {
            return messageInfos.Size();
        }

        public ObjectList GetMessageParts() {
            return messageParts;
        }

        public int GetMessagePartCount() {
            return messageParts.Size();
        }

        /// <summary>
        /// Returns the mailbox entry at index, creating an empty one in a null slot first.
        /// </summary>
        public ServerEntry GetMailboxEntry(int index) {
            EnsureMailbox(index);
            return (ServerEntry) mailboxes.Get(index);
        }

        /// <summary>
        /// Throws 202 for an index outside the list and fills a null slot with an empty
        /// ServerEntry.
        /// </summary>
        internal void EnsureMailbox(int index) {
            if (index < 0 || index >= mailboxes.Size())
            {
                throw new CodedException(202, "Invalid MailboxIndex.");
            }

            if (mailboxes.Get(index) == null) {
                mailboxes.Put(new ServerEntry(), index);
            }
        }

        public ObjectList GetMailboxes() {
            return mailboxes;
        }

        public int GetMailboxCount() {
            return mailboxes.Size();
        }

        /// <summary>
        /// Same rules as SetRecipientCount: a negative count is ignored, a smaller one truncates
        /// and a larger one pads with empty entries.
        /// </summary>
        public void SetMailboxCount(int count) {
            if (count >= 0) {
                if (count <= mailboxes.Size()) {
                    mailboxes.SetCount(count);
                }
                else {
                    for (int index = mailboxes.Size(); index < count; ++index) {
                        mailboxes.Add(new ServerEntry());
                    }
                }
            }
        }

        public int GetMailPort() {
            return GetMailboxSize();
        }

        public void SetMailPort(int port) {
            SetRemotePort(port);
        }

        public String GetMailServer() {
            return GetRemoteHost();
        }

        public void SetMailServer(String server) {
            SetIfModifiedSince(server);
        }

        public String GetMessageContentEncoding() {
            return messageContentEncoding;
        }

        public String GetMessageContentType() {
            return messageContentType;
        }

        public int GetMessageCount() {
            return messageCount;
        }

        public String GetMessageDate() {
            return messageDate;
        }

        public String GetMessageDeliveryTime() {
            return messageDeliveryTime;
        }

        public String GetMessageFlags() {
            return messageFlags;
        }

        public void SetMessageFlags(String value) {
            messageFlags = value != null ? value : "";
        }

        public String GetMessageFrom() {
            return messageFrom;
        }

        public ObjectList GetMessageHeaders() {
            return messageHeaders;
        }

        /// <summary>
        /// Rebuilds header text from messageHeaders, folded at 72 columns when foldHeaders is set.
        /// </summary>
        public String GetMessageHeadersString() {
            return BuildHeaderText(foldHeaders);
        }

        /// <summary>
        /// Parses value into messageHeaders through HeaderParser. APPEND later writes those headers
        /// back in folded form.
        /// </summary>
        public void SetMessageHeadersString(String value) {
            HeaderParser.ParseInto(messageHeaders, value);
        }

        public String GetMessageId() {
            return messageId;
        }

        public String GetMessageInReplyTo() {
            return messageInReplyTo;
        }

        public String GetMessageNetId() {
            return messageNetId;
        }

        public String GetMessageReplyTo() {
            return messageReplyTo;
        }

        public String GetMessageSender() {
            return messageSender;
        }

        public String GetMessageSet() {
            return messageSet;
        }

        /// <summary>
        /// A different or null set clears messageContentEncoding and partEncoding, so a decoding
        /// choice from the previous message is not applied to the new one. Null is stored as "".
        /// </summary>
        public void SetMessageSet(String value) {
            if (value == null || !value.Equals(messageSet)) {
                messageContentEncoding = partEncoding = "";
            }

            messageSet = value != null ? value : "";
        }

        public long GetMessageSize() {
            return messageSize;
        }

        public String GetMessageSubject() {
            return messageSubject;
        }

        /// <summary>
        /// Decodes messageText with messageTextCharset mapped through the charset aliases, or with
        /// ArticleFormatter's default when no charset is known. If decoding throws, the error goes
        /// out through OnStatus and the bytes are decoded with a null charset instead.
        /// </summary>
        public String GetDecodedText() {
            try {
                if (messageTextCharset.Length > 0) {
                    return StringUtil2.GetString(messageText.ToArray(), ResolveCharsetAlias(messageTextCharset));
                }

                return ArticleFormatter.GetString(messageText.ToArray());
            } catch (System.Exception ex) {
                CodedException error = new CodedException(ex);
                OnStatus(error.GetCode(), error.GetText());
                return StringUtil2.GetString(messageText.ToArray(), null);
            }
        }

        /// <summary>
        /// Stores the text as bytes through ArticleFormatter, with null taken as "". The charset is
        /// cleared because the bytes now follow ArticleFormatter's encoding.
        /// </summary>
        public void SetMessageText(String value) {
            String text = value != null ? value : "";
            messageText.AssignAll(ArticleFormatter.GetBytes(text));
            messageTextCharset = "";
        }

        /// <summary>
        /// Sets MIME and text decoding together. AutoDecodeText can later be changed on its own
        /// through GetContentText.
        /// </summary>
        public void SetAutoDecodeMime(bool value) {
            autoDecodeMime = value;
            autoDecodeText = value;
        }

        public bool IsAutoDecodeMime() {
            return autoDecodeMime;
        }

        public void SetAutoDecodeHeaders(bool value) {
            autoDecodeHeaders = value;
        }

        public bool IsAutoDecodeHeaders() {
            return autoDecodeHeaders;
        }

        public bool IsIncludeHeaders() {
            return overwrite;
        }

        public void SetOverwrite(bool value) {
            overwrite = value;
        }

        public bool HasHeadersFolded() {
            return foldHeaders;
        }

        public void SetHeadersFolded(bool value) {
            foldHeaders = value;
        }

        public String GetPartId() {
            return partId;
        }

        public void SetPartId(String value) {
            partId = value != null ? value : "";
        }

        public String GetPassword() {
            return password;
        }

        public void SetPassword(String value) {
            password = value != null ? value : "";
        }

        public int GetRecentCount() {
            return recentCount;
        }

        public String GetSortCriteria() {
            return sortCriteria;
        }

        /// <summary>
        /// Strips outer parentheses repeatedly: "((DATE))" becomes "(DATE)" and then "DATE". A
        /// missing closing parenthesis drops only the opening one, and null becomes "". Search and
        /// ResolveSortedSet add one pair back when sending SORT.
        /// </summary>
        public void SetSortCriteria(String criteria) {
            if (criteria == null) {
                criteria = "";
            }

            while (criteria.StartsWith(OpenParen)) {
                int end = criteria.Length;
                if (criteria[end - 1] == ')')
                {
                    --end;
                }

                criteria = StringUtil2.Substring(criteria, 1, end);
            }

            sortCriteria = criteria;
        }

        public bool GetUseUids() {
            return useUids;
        }

        public String GetUidValidity() {
            return uidValidity;
        }

        public void SetUseUids(bool value) {
            useUids = value;
        }

        public String GetUser() {
            return user;
        }

        public void SetUser(String value) {
            user = value != null ? value : "";
        }

        /// <summary>
        /// Converts received bytes to text with ArticleFormatter, so its charset setting also
        /// governs protocol lines.
        /// </summary>
        protected internal override String DecodeText(byte[] data, int offset, int length) {
            return ArticleFormatter.GetString(data, offset, length);
        }

        protected internal int GetEncodingKind() {
            return 0;
        }

        protected internal String PassThrough(String value) {
            return value;
        }

        protected internal void SetFetchOptions(String value) {
            fetchOptions = value;
        }

        /// <summary>
        /// Reads one response line. When the line ends with an IMAP literal marker {n}, it reads
        /// exactly n more bytes and appends them after CRLF, and repeats while each following line
        /// ends in another marker, so callers get one string with all literals inline. Text and
        /// part fetches skip this because ParseTextResponse reads their literal line by line.
        /// </summary>
        internal override void ReceiveUntilLine() {
            try {
                connection.SetIsAsync(true);
                if (currentAction == ActionFetchText || currentAction == ActionFetchPart) {
                    base.ReceiveUntilLine();
                    return;
                }
                TextBuffer2 response = new TextBuffer2();
                while (true) {
                    base.ReceiveUntilLine();
                    response.Append(base.received);
                    if (!base.received.EndsWith("}")) {
                        break;
                    }

                    // For example, with "* 3 FETCH (BODY[HEADER] {120}", start points just after
                    // "{" and the text up to the final "}" parses as 120.
                    int start = base.received.LastIndexOf("{") + 1;
                    int literalLength = int.Parse(StringUtil2.Substring(base.received, start, base.received.Length - 1));
                    response.Append("\r\n");
                    // The progress total is the literal size. Progress events are suppressed
                    // during a FETCH of message info, so listing many messages raises none.
                    progressTrackers[1].total = literalLength;
                    if (literalLength > 0) {
                        if (currentAction != ActionFetchInfo) {
                            OnProgressStep(1);
                        }

                        // The line terminator is cleared so reads return raw bytes instead of
                        // waiting for CRLF; CRLF is restored after the literal.
                        SetLineTerminator(AuthenticatorSettings.EmptyBytes);
                        lock (a)
                        {
                            int readCount = 0;
                            // Reads in chunks capped by GetProtocolId(). The connection's maximum
                            // read length limits each read to the chunk and is reduced in
                            // ProcessBytes. Only up to chunk bytes are taken from lineBuffer, and
                            // any rest stays there for the next line.
                            while (readCount < literalLength) {
                                int chunk = literalLength - readCount;
                                chunk = Math.Min(chunk, GetProtocolId());
                                connection.SetMaxReadLength(chunk);
                                SetUsePlatformClient(true);
                                WaitForTimeout();
                                if (base.lineBuffer.GetLength() > 0) {
                                    int taken = Math.Min(chunk, base.lineBuffer.GetLength());
                                    readCount += taken;
                                    String text = base.lineBuffer.GetStringRange(0, taken);
                                    base.lineBuffer.RemoveRange(0, taken);
                                    if (currentAction != ActionFetchInfo) {
                                        RaiseProgress(1, readCount, text);
                                    }

                                    response.Append(text);
                                }
                            }

                            SetUsePlatformClient(false);
                        }

                        if (currentAction != ActionFetchInfo) {
                            OnFinished(1);
                        }

                        // Clearing the read limit lets later reads run unbounded again.
                        connection.SetMaxReadLength(0);
                        SetLineTerminator(AuthenticatorSettings.CrLf);
                    }
                }

                // The header line with its literals inlined replaces received for the parsers.
                base.received = response.ToString();
            } finally {
                connection.SetIsAsync(false);
            }
        }

        /// <summary>
        /// Any parse failure, including null, junk or overflow, yields 0, so a malformed count
        /// reads as zero instead of throwing.
        /// </summary>
        internal static int ParseIntSafe(String value) {
            try {
                return int.Parse(value);
            } catch (Exception) {
                return 0;
            }
        }

        /// <summary>
        /// Same as ParseIntSafe for 64-bit sizes.
        /// </summary>
        internal static long ParseLongSafe(String value) {
            try {
                return long.Parse(value);
            } catch (Exception) {
                return 0;
            }
        }

        /// <summary>
        /// Scans a flat key/value list such as ("CHARSET" "UTF-8" "NAME" "a.txt") two values at a
        /// time. The first key that matches name without regard to case returns its value through
        /// DecodeHeaderValue. A trailing key with no value, or no match, gives "".
        /// </summary>
        private String GetParameter(String list, String name) {
            SExpressionReader reader = new SExpressionReader(list, true);

            while (reader.HasMore()) {
                String key = reader.ReadValue();
                if (!reader.HasMore()) {
                    return "";
                }

                String value = reader.ReadValue();
                if (StringUtil2.EqualsIgnoreCase(key, name)) {
                    return DecodeHeaderValue(value);
                }
            }

            return "";
        }

        /// <summary>
        /// Skips the leading parenthesized subparts of a multipart body structure and returns the
        /// first plain token, unescaped; for example, "MIXED" from ((...)(...) "MIXED" ...). A
        /// structure with no such token gives "".
        /// </summary>
        private String GetMultipartSubtype(String structure) {
            String token = null;
            TextBuffer2 result = new TextBuffer2();
            for (SExpressionReader reader = new SExpressionReader(structure, true); reader.HasMore() && (token == null || token.StartsWith(OpenParen)); token = reader.ReadToken(false)) {}

            if (token != null) {
                SExpressionReader.UnescapeInto(token, 0, result);
            }

            return result.ToString();
        }

        /// <summary>
        /// Handles one untagged line during NOOP, SELECT, EXAMINE or raw IDLE. "* FLAGS (...)" sets
        /// mailboxFlags, "* 17 EXISTS" sets messageCount to 17 and "* 2 RECENT" sets recentCount to
        /// 2. "* OK [UIDVALIDITY 42] ..." stores "42", the trimmed text between the keyword and
        /// "]". Other lines are ignored.
        /// </summary>
        private void ParseSelectResponse() {
            SExpressionReader reader = new SExpressionReader(base.received);
            reader.ReadValue();
            String first = reader.ReadValue();
            String second = reader.ReadValue();

            if (StringUtil2.EqualsIgnoreCase(first, "FLAGS")) {
                mailboxFlags = second;
                return;
            }

            if (StringUtil2.EqualsIgnoreCase(second, "EXISTS")) {
                messageCount = ParseIntSafe(first);
                return;
            }

            if (StringUtil2.EqualsIgnoreCase(second, "RECENT")) {
                recentCount = ParseIntSafe(first);
                return;
            }

            if (StringUtil2.EqualsIgnoreCase(first, "OK")) {
                int start = base.received.ToLower().IndexOf("uidvalidity");
                if (start == -1) {
                    return;
                }

                start += "uidvalidity".Length;
                int end = base.received.IndexOf("]", start);
                if (end == -1) {
                    return;
                }

                uidValidity = StringUtil2.Substring(base.received, start, end).Trim();
            }
        }

        /// <summary>
        /// Skips EXISTS, RECENT and EXPUNGE lines. For "* LIST (\HasNoChildren) "/" Drafts" it
        /// reads the flags, delimiter and name, decodes the name and adds a mailbox entry.
        /// </summary>
        private void ParseListResponse() {
            if (IsStatusResponse()) {
                return;
            }

            SExpressionReader reader = new SExpressionReader(base.received);
            reader.ReadValue();
            reader.ReadValue();
            String flags = reader.ReadValue();
            String delimiter = reader.ReadValue();
            String name = DecodeMailboxName(reader.ReadValue());
            AddMailboxEntry(name, delimiter, flags);
        }

        /// <summary>
        /// Parses "alias=charset,alias2=charset2" into charsetAliases pairs. Empty input, or input
        /// without "=", clears the table. Pair i fills slots 2i and 2i+1. A part with an empty
        /// alias or more than one "=" leaves its slots null, and a lone "x" maps x to "".
        /// </summary>
        private void SetCharsetAliases(String aliases) {
            if (StringUtil2.IsNullOrEmpty(aliases) || !aliases.Contains("=")) {
                charsetAliases = null;
                return;
            }

            String[] pairs = StringUtil2.Split(aliases, ",", true, false);
            charsetAliases = new String[pairs.Length * 2];
            for (int index = 0; index < pairs.Length; ++index) {
                String[] pair = StringUtil2.Split(pairs[index], "=", true, false);
                if (pair.Length == 2 || pair.Length == 1 && !StringUtil2.IsNullOrEmpty(pair[0])) {
                    charsetAliases[index * 2] = pair[0];
                    charsetAliases[index * 2 + 1] = pair.Length > 1 ? pair[1] : "";
                }
            }
        }

        /// <summary>
        /// Rebuilds the comma-separated "alias=charset" text. A null slot adds nothing but is still
        /// separated by a comma from the next pair.
        /// </summary>
        private String GetCharsetAliases() {
            if (charsetAliases == null || charsetAliases.Length < 2) {
                return "";
            }

            String result = "";
            for (int index = 0; index < charsetAliases.Length - 1; index = index + 2) {
                if (result.Length > 0) {
                    result = result + ",";
                }

                if (!StringUtil2.IsNullOrEmpty(charsetAliases[index])) {
                    result = result + charsetAliases[index];
                    result = result + "=";
                    result = result + charsetAliases[index + 1];
                }
            }

            return result;
        }

        /// <summary>
        /// Parses a stored FETCH line with events suppressed. The finally block restores events
        /// even when parsing throws.
        /// </summary>
        private void LoadFetchInfoResponse(String response) {
            suppressEvents = true;

            try {
                ParseFetchResponse(response);
            } finally {
                suppressEvents = false;
            }
        }

        private String GetLastFetchResponse() {
            return lastFetchResponse;
        }

        /// <summary>
        /// Matches the alias exactly, case included. Unmatched or null charsets come back
        /// unchanged.
        /// </summary>
        private String ResolveCharsetAlias(String charset) {
            if (charsetAliases == null || charsetAliases.Length < 2 || charset == null) {
                return charset;
            }

            for (int index = 0; index < charsetAliases.Length - 1; index = index + 2) {
                if (charset.Equals(charsetAliases[index])) {
                    return charsetAliases[index + 1];
                }
            }

            return charset;
        }

        private ObjectReference ParseAddress(String address) {
            SExpressionReader reader = new SExpressionReader(address, true);
            String rawName = reader.ReadValue();
            String name = DecodeHeaderValue(rawName);
            reader.ReadValue();
            String mailAddress = reader.ReadValue() + "@" + reader.ReadValue();
            return new ObjectReference(name, mailAddress, "", 0);
        }

        /// <summary>
        /// NIL, empty or "()" gives "". Otherwise each parenthesized address is formatted for
        /// display and the results are joined with ", ".
        /// </summary>
        private String FormatAddressList(String list) {
            list = NilToEmpty(list);
            if (list.Length <= 0 || list.Equals("()")) {
                return "";
            }

            SExpressionReader reader = new SExpressionReader(list, true);
            String token = reader.ReadToken(false);
            TextBuffer2 result = new TextBuffer2(ParseAddress(token).ToDisplayString());
            while ((token = reader.ReadToken(false)).Length > 0) {
                result.Append(", ").Append(ParseAddress(token).ToDisplayString());
            }

            return result.ToString();
        }

        /// <summary>
        /// Same parsing as FormatAddressList but returns the address objects. NIL, empty or "()"
        /// gives an empty list.
        /// </summary>
        private ObjectList ParseAddressList(String list) {
            ObjectList result = new ObjectList();
            list = NilToEmpty(list);
            if (list.Length <= 0 || list.Equals("()")) {
                return result;
            }

            SExpressionReader reader = new SExpressionReader(list, true);
            String token = reader.ReadToken(false);
            result.Put(ParseAddress(token));
            while ((token = reader.ReadToken(false)).Length > 0) {
                result.Put(ParseAddress(token));
            }

            return result;
        }

        /// <summary>
        /// Reads the ENVELOPE fields in fixed order: date, subject, from, sender, reply-to, to, cc,
        /// bcc, in-reply-to, message-id. To, Cc and Bcc addresses are appended to recipients with
        /// scopes 0, 1 and 2, which the To and Cc getters filter on.
        /// </summary>
        private void ParseEnvelope(String envelope) {
            SExpressionReader reader = new SExpressionReader(envelope, true);
            messageDate = NilToEmpty(reader.ReadValue());
            messageSubject = DecodeHeaderValue(reader.ReadValue());
            messageFrom = FormatAddressList(reader.ReadToken(false));
            messageSender = FormatAddressList(reader.ReadToken(false));
            messageReplyTo = FormatAddressList(reader.ReadToken(false));
            ObjectList toList = ParseAddressList(reader.ReadToken(false));
            for (int index = 0; index < toList.Size(); ++index) {
                ObjectReference recipient = (ObjectReference) toList.Get(index);
                recipient.SetScope(0);
                recipients.Add(recipient);
            }

            ObjectList ccList = ParseAddressList(reader.ReadToken(false));
            for (int index = 0; index < ccList.Size(); ++index) {
                ObjectReference recipient = (ObjectReference) ccList.Get(index);
                recipient.SetScope(1);
                recipients.Add(recipient);
            }

            ObjectList bccList = ParseAddressList(reader.ReadToken(false));
            for (int index = 0; index < bccList.Size(); ++index) {
                ObjectReference recipient = (ObjectReference) bccList.Get(index);
                recipient.SetScope(2);
                recipients.Add(recipient);
            }

            messageInReplyTo = NilToEmpty(reader.ReadValue());
            messageNetId = NilToEmpty(reader.ReadValue());
        }

        /// <summary>
        /// Checks whether the current line is a status line, with no extra keywords.
        /// </summary>
        private bool IsStatusResponse() {
            return IsStatusResponse("");
        }

        /// <summary>
        /// Treats "* n EXISTS", "* n RECENT" and "* n EXPUNGE" as status lines, so parsers skip
        /// them; EXISTS and RECENT also update their counts. extraKeywords adds keywords matched as
        /// substrings against the third token, as with "FETCH" during a search.
        /// </summary>
        private bool IsStatusResponse(String extraKeywords) {
            SExpressionReader reader = new SExpressionReader(base.received);
            reader.ReadValue();
            String number = reader.ReadValue();
            String keyword = reader.ReadValue();
            if (StringUtil2.EqualsIgnoreCase(keyword, "EXISTS")) {
                messageCount = ParseIntSafe(number);
                return true;
            }

            if (StringUtil2.EqualsIgnoreCase(keyword, "RECENT")) {
                recentCount = ParseIntSafe(number);
                return true;
            }

            if (StringUtil2.EqualsIgnoreCase(keyword, "EXPUNGE")) {
                return true;
            }

            if (!StringUtil2.IsNullOrEmpty(extraKeywords) && extraKeywords.IndexOf(keyword) >= 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds messageParts from BODYSTRUCTURE. A multipart top level sets messageContentType
        /// to "multipart/&lt;subtype&gt;" and numbers its children 1, 2 and so on. A single-part
        /// message reads type, CHARSET, encoding and size from fixed positions (type, subtype,
        /// params, id, description, encoding, size) and adds no part entries.
        /// </summary>
        private void ParseBodyStructure(String structure) {
            SExpressionReader reader = new SExpressionReader(structure, true);
            messageParts.Clear();
            String token = reader.ReadToken(false);
            if (token.StartsWith(OpenParen)) {
                String subtype = GetMultipartSubtype(structure);
                messageContentType = "multipart/" + subtype;
                int index = 1;
                while (token.StartsWith(OpenParen)) {
                    ParseBodyPart(token, (index++).ToString(), subtype);
                    token = reader.ReadToken(false);
                }

                return;
            }

            messageContentType = token + "/" + reader.ReadValue();
            messageCharset = GetParameter(reader.ReadValue(), "CHARSET");
            reader.ReadValue();
            reader.ReadValue();
            messageContentEncoding = reader.ReadValue();
            token = reader.ReadValue();
            messageSize = messageSizeLong = ParseLongSafe(token);
        }

        /// <summary>
        /// Adds a part entry for one body structure and recurses into nested multiparts with dotted
        /// numbers, so the children of part "2" become "2.1" and "2.2". The subtype of the
        /// enclosing multipart is recorded with each part.
        /// </summary>
        private void ParseBodyPart(String structure, String partNumber, String parentSubtype) {
            SExpressionReader reader = new SExpressionReader(structure, true);
            String token = reader.ReadToken(false);
            if (token.StartsWith(OpenParen)) {
                String subtype = GetMultipartSubtype(structure);
                int index = 1;
                while (token.StartsWith(OpenParen)) {
                    // An empty partNumber gives plain numbers 1, 2 and so on instead of a leading
                    // dot.
                    String prefix = partNumber.Length != 0 ? partNumber + "." : partNumber;
                    ParseBodyPart(token, prefix + (index++), subtype);
                    token = reader.ReadToken(false);
                }

                return;
            }

            String contentType = token.ToLower() + "/" + reader.ReadValue().ToLower();
            String parameters = reader.ReadValue();
            String contentId = NilToEmpty(reader.ReadValue());
            reader.ReadValue();
            String encoding = reader.ReadValue();
            long size = ParseLongSafe(reader.ReadValue());
            String disposition = "";
            String nestedPartId;
            String nested;
            // A message/rfc822 part carries an envelope, the nested body structure and a line
            // count after its size. The nested structure keeps the same part number when it is
            // multipart; when its second character is not "(" (single part), ".1" is appended.
            if (StringUtil2.EqualsIgnoreCase(contentType, "message/rfc822")) {
                reader.ReadValue();
                nested = reader.ReadToken(false);
                reader.ReadValue();
                if (reader.HasMore()) {
                    reader.ReadValue();
                }

                if (reader.HasMore()) {
                    disposition = NilToEmpty(reader.ReadValue());
                }

                AddPartEntry(partNumber, size, contentType, "", encoding, parameters, parentSubtype, contentId, disposition);
                if (nested.Length == 0) {
                    return;
                }

                if (nested.Length > 1 && nested[1] != OpenParen[0]) {
                    nestedPartId = partNumber + ".1";
                }
                else {
                    nestedPartId = partNumber;
                }

                ParseBodyPart(nested, nestedPartId, "");
                return;
            }

            // Strips the surrounding parentheses of the parameter list. If that throws on a short
            // value, the list stays "".
            String parameterList = "";
            try {
                parameterList = StringUtil2.Substring(parameters, 1, parameters.Length - 1);
            } catch (Exception) {}

            if (contentType.StartsWith("text/")) {
                reader.ReadValue();
            }

            if (reader.HasMore()) {
                reader.ReadValue();
            }

            if (reader.HasMore()) {
                disposition = NilToEmpty(reader.ReadValue());
            }

            // The file name comes from the Content-Type NAME parameter. When NAME is empty but a
            // disposition exists, or useAttachmentNameParam is off, the disposition's FILENAME is
            // tried, then the extended FILENAME* form. FILENAME* is decoded only when
            // autoDecodeHeaders is set, and a name found there replaces NAME.
            String fileName = GetParameter(parameterList, "NAME");
            if (!useAttachmentNameParam || (fileName.Length == 0 && disposition.Length > 0)) {
                String dispositionName = "";
                bool extended = false;
                while (true) {
                    SExpressionReader dispositionReader = new SExpressionReader(disposition, true);
                    while (dispositionReader.HasMore() && dispositionName.Length == 0) {
                        dispositionName = GetParameter(dispositionReader.ReadValue(), "FILENAME" + (extended ? "*" : ""));
                    }

                    if (dispositionName.Length > 0) {
                        if (!extended || !autoDecodeHeaders) {
                            break;
                        }

                        dispositionName = DecodeExtendedValue(dispositionName);
                        break;
                    }

                    if (extended) {
                        break;
                    }

                    extended = true;
                }

                if (dispositionName.Length > 0) {
                    fileName = dispositionName;
                }
            }

            AddPartEntry(partNumber, size, contentType, fileName, encoding, parameters, parentSubtype, contentId, disposition);
        }

        /// <summary>
        /// Handles the charset'language'value form: text before the first quote is the charset and
        /// the part after the last quote is the value. With fewer than two quotes, the whole string
        /// is used and the charset stays empty. The bytes are finally converted with that charset.
        /// </summary>
        private String DecodeExtendedValue(String value) {
            if (StringUtil2.IsNullOrEmpty(value)) {
                return value;
            }

            int first = value.IndexOf("'");
            int last = value.LastIndexOf("'");
            String charset = "";
            if (first != last && first != -1 && last != -1) {
                charset = StringUtil2.Substring(value, 0, first);
                value = StringUtil2.Substring(value, last + 1);
            }

            if (StringUtil2.IsNullOrEmpty(value)) {
                return value;
            }

            byte[] bytes = StringUtil2.GetBytes(value, ArticleFormatter.GetEncodingName());
            ByteBuffer4 decoded = new ByteBuffer4();
            for (int index = 0; index < bytes.Length; ++index) {
                byte current = bytes[index];
                if (current == 37 && index + 2 < bytes.Length) {
                    decoded.AppendByte((byte) (StringUtil2.ParseHex(ArticleFormatter.GetString(bytes, index + 1, 2)) & 255L));
                }
                else {
                    decoded.AppendByte(current);
                }
            }

            return StringUtil2.GetString(decoded.ToArray(), charset);
        }

        private void ParseFetchLine() {
            ParseFetchResponse(base.received);
        }

        /// <summary>
        /// Parses "* 12 FETCH (items)". Status lines are skipped and the line is kept as
        /// lastFetchResponse. The item list goes to ParseMimeHeaders during the part MIME header
        /// action and to ParseMessageInfo otherwise. If fetchOptions request BODY but the line
        /// lacks it, as in an unsolicited flags update, the line is ignored so it does not
        /// overwrite message info.
        /// </summary>
        private void ParseFetchResponse(String response) {
            if (IsStatusResponse()) {
                return;
            }

            lastFetchResponse = response;
            SExpressionReader reader = new SExpressionReader(response);
            reader.ReadValue();
            String sequence = reader.ReadValue();
            reader.ReadValue();
            SExpressionReader items = new SExpressionReader(reader.ReadToken(false), true);
            if (currentAction != ActionFetchPartHeaders) {
                if (fetchOptions.Contains("BODY") && !response.Contains("BODY")) {
                    return;
                }

                ParseMessageInfo(sequence, items);
            }
            else {
                ParseMimeHeaders(items);
            }
        }

        /// <summary>
        /// Works only when autoDecodeMime is on and the item is BODY[&lt;partId&gt;.MIME]. Its
        /// header lines set partEncoding from Content-Transfer-Encoding and partCharset from a
        /// charset parameter of Content-Type; when several charsets appear, the last one wins.
        /// </summary>
        private void ParseMimeHeaders(SExpressionReader items) {
            String name;
            while ((name = items.ReadValue()).Length > 0) {
                String value = items.ReadToken(false);
                if (autoDecodeMime && StringUtil2.EqualsIgnoreCase(name, "BODY[" + this.partId + ".MIME]")) {
                    HeaderParser parser = new HeaderParser(value);
                    for (int index = 0; index < parser.GetCount(); ++index) {
                        String headerName = parser.GetName(index);
                        if (StringUtil2.EqualsIgnoreCase(headerName, "Content-Transfer-Encoding")) {
                            partEncoding = parser.GetValue(index);
                        }
                        else if (StringUtil2.EqualsIgnoreCase(headerName, "Content-Type")) {
                            ObjectList parameters = ContentTypeParam.ParseList(parser.GetValue(index));
                            for (int position = 0; position < parameters.Size(); ++position) {
                                ContentTypeParam parameter = (ContentTypeParam) parameters.Get(position);
                                if (parameter.HasName("charset")) {
                                    partCharset = parameter.GetValue();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first BODY item of the FETCH line as the part's MIME header block. The block
        /// is stored trimmed in mimePartHeaders and refills messageHeaders, and the rest of the
        /// line is not read.
        /// </summary>
        private void ParseMimePartHeaders() {
            messageHeaders.Clear();
            SExpressionReader reader = new SExpressionReader(base.received);
            reader.ReadValue();
            reader.ReadValue();
            reader.ReadValue();

            SExpressionReader items = new SExpressionReader(reader.ReadToken(false), true);
            String name;
            while ((name = items.ReadValue()).Length > 0) {
                if (name.StartsWith("BODY")) {
                    String value = items.ReadToken(false);
                    mimePartHeaders = value.Trim();
                    ParseHeaderLines(mimePartHeaders);
                    return;
                }
            }
        }

        /// <summary>
        /// Resets every per-message field and list before a new FETCH result is parsed, so no value
        /// carries over from the previous message.
        /// </summary>
        private void ClearMessage() {
            messageId = "";
            messageSubject = "";
            messageContentType = "";
            messageContentEncoding = "";
            messageInReplyTo = "";
            messageNetId = "";
            messageFlags = "";
            messageFrom = "";
            messageSender = "";
            messageReplyTo = "";
            messageDate = "";
            messageDeliveryTime = "";
            messageText = new ByteBuffer4();
            messageTextCharset = "";
            gmailMessageId = "";
            gmailThreadId = "";
            gmailLabels = "";
            messageHeaders.Clear();
            messageSize = 0;
            recipients = new ObjectList();
            messageParts.Clear();
        }

        /// <summary>
        /// Clears the current message, then sets fields from each name/value item. messageId starts
        /// as the sequence number and is replaced by UID when present. The result is recorded
        /// through AddMessageEntry, subject to messageInfoLimit.
        /// </summary>
        private void ParseMessageInfo(String sequence, SExpressionReader items) {
            ClearMessage();
            messageId = sequence;
            String name;
            while ((name = items.ReadValue()).Length > 0) {
                String value = items.ReadToken(false);
                if (StringUtil2.EqualsIgnoreCase(name, "UID")) {
                    messageId = value;
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "FLAGS")) {
                    messageFlags = NilToEmpty(value);
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "INTERNALDATE")) {
                    messageDeliveryTime = NilToEmpty(value);
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "RFC822.SIZE")) {
                    messageSize = messageSizeLong = ParseLongSafe(value);
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "ENVELOPE")) {
                    ParseEnvelope(value);
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "BODY") || StringUtil2.EqualsIgnoreCase(name, "BODYSTRUCTURE")) {
                    ParseBodyStructure(value);
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "X-GM-THRID")) {
                    gmailThreadId = NilToEmpty(value);
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "X-GM-MSGID")) {
                    gmailMessageId = NilToEmpty(value);
                }
                else if (StringUtil2.EqualsIgnoreCase(name, "X-GM-LABELS")) {
                    gmailLabels = DecodeMailboxName(NilToEmpty(value));
                }
            }

            AddMessageEntry(messageId, messageSubject, messageDate, messageFrom, messageFlags, messageSize, gmailMessageId, gmailThreadId, gmailLabels);
        }

        /// <summary>
        /// Handles "* n FETCH (UID 5 RFC822.HEADER {k}...)" after ReceiveUntilLine has inlined the
        /// literal. A BODY or RFC822 item is split into headers, and a UID item sets messageId.
        /// Item names are compared in upper case.
        /// </summary>
        private void ParseHeadersResponse() {
            if (IsStatusResponse()) {
                return;
            }

            messageHeaders.Clear();
            SExpressionReader reader = new SExpressionReader(base.received);
            reader.ReadValue();
            reader.ReadValue();
            reader.ReadValue();
            reader = new SExpressionReader(reader.ReadToken(false), true);
            String name;
            while ((name = reader.ReadValue().ToUpper()).Length > 0) {
                String value = reader.ReadToken(false);
                if (name.Equals("UID")) {
                    messageId = value;
                }
                else if (name.StartsWith("BODY") || name.StartsWith("RFC822")) {
                    ParseHeaderLines(value.Trim());
                }
            }
        }

        /// <summary>
        /// Splits the block into non-empty CRLF lines and adds each as a header. A line that starts
        /// with whitespace is a continuation (name "") appended to the previous header. When
        /// includeHeaders is set and output is pending, each line plus CRLF is also written out
        /// with progress, followed by one blank line; the progress total is the block length plus
        /// 4.
        /// </summary>
        private void ParseHeaderLines(String headers) {
            int written = 0;
            if (includeHeaders && HasPendingData()) {
                progressTrackers[1].total = headers.Length + 4;
                OnProgressStep(1);
            }

            String[] lines = StringUtil2.SplitNonEmpty(StringUtil2.Normalize(headers), "\r\n");
            for (int index = 0; index < lines.Length; ++index) {
                if (includeHeaders && HasPendingData()) {
                    try {
                        WriteChunkWithSuffix(StringUtil2.GetBytes(lines[index], ArticleFormatter.GetEncodingName()), AuthenticatorSettings.CrLf);
                    } catch (CodedException ex) {
                        SetPendingError(ex);
                        y(ex);
                    }

                    written += lines[index].Length + 2;
                    RaiseProgress(1, written, lines[index] + "\r\n");
                }

                String name = "";
                String value = lines[index];
                // With ignoreEmptyHeaderFields, a line starting with ":" becomes a header named by
                // the rest of the line, with an empty value. A line with no colon, or a leading
                // colon without that option, keeps the name "" and is treated as a continuation.
                if (!char.IsWhiteSpace(lines[index][0])) {
                    int colon = lines[index].IndexOf(":");
                    if (colon > 0) {
                        name = StringUtil2.Substring(value, 0, colon);
                        value = StringUtil2.Substring(value, colon + 1);
                    }
                    else if (colon == 0 && ignoreEmptyHeaderFields) {
                        name = StringUtil2.Substring(value, colon + 1).Trim();
                        value = "";
                    }
                }

                String decoded = DecodeHeaderValue(value);
                // The third argument records whether decoding left the trimmed value unchanged.
                AddHeader(name, decoded, decoded.Equals(value.Trim()));
            }

            if (includeHeaders && HasPendingData()) {
                try {
                    WriteChunkWithSuffix(AuthenticatorSettings.EmptyBytes, AuthenticatorSettings.CrLf);
                } catch (CodedException ex) {
                    SetPendingError(ex);
                    y(ex);
                }

                written += 2;
                RaiseProgress(1, written, "\r\n");
                OnFinished(1);
            }
        }

        /// <summary>
        /// Mode 1 decodes base64 through StringUtil2. Other modes go through the shared codec with
        /// strict checking off; 2 is quoted-printable here. A codec failure yields an empty array,
        /// which drops that line's content.
        /// </summary>
        private byte[] DecodeContent(int mode, String text) {
            if (mode == 1) {
                return StringUtil2.DecodeBase64(text);
            }

            codec.SetStrict(false);
            codec.SetEncoded(ArticleFormatter.GetBytes(text));
            codec.SetFormat(mode);
            try {
                codec.DecodeEncoded();
            } catch (CodedException) {
                return AuthenticatorSettings.EmptyBytes;
            }

            return codec.GetPlain();
        }

        /// <summary>
        /// Decodes one line of fetched text and writes it out. Transfer decoding applies only under
        /// autoDecodeMime: FetchText uses messageContentEncoding when autoDecodeText is set, and
        /// part fetches use partEncoding. The result goes to the pending stream or file, or
        /// otherwise into messageText, and progress is raised at position.
        /// </summary>
        private void WriteTextLine(String line, int position) {
            byte[] data = null;
            bool appendNewLine = true;
            try {
                String encoding = "";
                if (autoDecodeMime) {
                    if (currentAction == ActionFetchText) {
                        if (autoDecodeText) {
                            encoding = messageContentEncoding;
                        }
                    }
                    else {
                        encoding = partEncoding;
                    }
                }

                if (encoding != null && encoding.Length > 0) {
                    if (StringUtil2.EqualsIgnoreCase(encoding, "quoted-printable")) {
                        data = DecodeContent(2, line);
                        // A quoted-printable line ending in "=" is a soft line break, so no CRLF
                        // is added. Base64 lines never get one, since their line breaks are not
                        // part of the data.
                        appendNewLine = !line.EndsWith("=");
                    }
                    else if (StringUtil2.EqualsIgnoreCase(encoding, "base64")) {
                        data = DecodeContent(1, line);
                        appendNewLine = false;
                    }
                    else if (!StringUtil2.EqualsIgnoreCase(encoding, "7bit") && !StringUtil2.EqualsIgnoreCase(encoding, "8bit") && !StringUtil2.EqualsIgnoreCase(encoding, "binary")) {
                        // Unknown encodings are reported with code 317, and the line is written
                        // without decoding.
                        OnStatus(317, "Unknown content encoding " + (char) 34 + encoding + (char) 34 + ".");
                    }
                }
            } catch (CodedException ex) {
                y(ex);
                SetPendingError(ex);
                return;
            }

            if (data == null) {
                data = ArticleFormatter.GetBytes(line);
            }

            if (appendNewLine) {
                byte[] extended = new byte[data.Length + 2];
                ArrayUtil.Copy(data, 0, extended, 0, data.Length);
                ArrayUtil.Copy(AuthenticatorSettings.CrLf, 0, extended, data.Length, 2);
                data = extended;
                line = line + "\r\n";
            }

            // A write failure becomes the pending error and processing continues with the progress
            // event.
            if (HasPendingData()) {
                try {
                    WriteChunkWithSuffix(data, AuthenticatorSettings.EmptyBytes);
                } catch (CodedException ex) {
                    SetPendingError(ex);
                    y(ex);
                }
            }
            else {
                messageText.AppendOrAssign(data);
            }

            RaiseProgress(1, position, line);
        }

        /// <summary>
        /// Reads the body text of a text or part fetch. A line ending in {n} announces an n-byte
        /// literal, read here line by line; otherwise a line with balanced parentheses carries the
        /// text as its last quoted string. Afterwards messageTextCharset comes from the message
        /// charset for FetchText, or from partCharset under autoDecodeMime.
        /// </summary>
        private void ParseTextResponse() {
            if (IsStatusResponse()) {
                return;
            }

            int total = -1;
            int readCount = 0;
            if (base.received.EndsWith("}")) {
                total = int.Parse(StringUtil2.Substring(base.received, base.received.LastIndexOf("{") + 1, base.received.Length - 1));
            }
            else {
                // Counts parenthesis depth outside quoted strings, skipping escaped characters, to
                // see whether the FETCH item list closes on this line.
                int depth = 0;
                bool quoted = false;
                for (int index = 0; index < base.received.Length; ++index) {
                    char current = base.received[index];
                    if (current == '"')
                    {
                        quoted = !quoted;
                    }
                    else if (quoted && current == '\\')
                    {
                        ++index;
                    }
                    else if (current == '(')
                    {
                        ++depth;
                    }
                    else if (current == ')')
                    {
                        --depth;
                    }
                }

                SExpressionReader reader = new SExpressionReader(base.received);
                String lastQuoted = reader.ReadLastQuoted();
                // A closed list with no quoted string, or one not preceded by a quote in the raw
                // line, carries no text, so nothing is written. If depth is not zero, the whole
                // line is written as text.
                if (depth == 0) {
                    if (StringUtil2.IsNullOrEmpty(lastQuoted)) {
                        return;
                    }

                    int position = base.received.LastIndexOf(lastQuoted);
                    if (position > 0 && base.received[position - 1] == '"') {
                        base.received = lastQuoted;
                    }
                    else {
                        return;
                    }
                }
            }

            messageText = new ByteBuffer4();
            // When headers were requested, FetchText or SendCommand has already opened the file;
            // otherwise it is opened here before the first text line.
            if (HasPendingData() && !includeHeaders) {
                try {
                    if (base.targetFilePath.Length != 0) {
                        OpenTargetFile(0);
                    }
                } catch (CodedException ex) {
                    SetPendingError(ex);
                    y(ex);
                }
            }

            progressTrackers[1].total = total;
            OnProgressStep(1);
            if (total < 0) {
                WriteTextLine(base.received, readCount);
            }
            else {
                // Each line adds its length plus 2 for the CRLF that ReceiveUntilLine removed, and
                // a final line longer than what remains is cut. For example, with total 10,
                // "hello" brings readCount to 7, then "world!" is cut to "wor" and readCount
                // becomes 12, ending the loop.
                while (readCount < total) {
                    ReceiveUntilLine();
                    if (readCount + base.received.Length > total) {
                        base.received = StringUtil2.Substring(base.received, 0, total - readCount);
                    }

                    readCount += base.received.Length + 2;
                    WriteTextLine(base.received, readCount);
                }
            }

            OnFinished(1);
            if (currentAction == ActionFetchText && messageCharset.Length > 0) {
                messageTextCharset = messageCharset;
                return;
            }

            if (autoDecodeMime && partCharset.Length > 0) {
                messageTextCharset = partCharset;
                return;
            }

            messageTextCharset = "";
        }

        /// <summary>
        /// Parses "* ACL mailbox id rights id rights ...". The mailbox name is decoded, and each
        /// identifier/rights pair raises RaiseFlagEvent.
        /// </summary>
        private void ParseAclResponse() {
            if (IsStatusResponse()) {
                return;
            }

            SExpressionReader reader = new SExpressionReader(base.received);
            reader.ReadValue();
            reader.ReadValue();
            String mailboxName = DecodeMailboxName(reader.ReadValue());
            String identifier = "";
            String rights = "";
            while (reader.HasMore()) {
                identifier = reader.ReadValue();
                rights = reader.ReadValue();
                RaiseFlagEvent(mailboxName, identifier, rights);
            }
        }

        /// <summary>
        /// Sends one SASL line and reads one reply. With requireOk, the reply must begin with the
        /// command counter followed by " OK ", otherwise 311 is thrown.
        /// </summary>
        private void SendAuthLine(String line, bool requireOk) {
            OnStatusText(0, line);
            SendCommand(line, "\r\n");
            OnStatusText(1, base.received);
            if (requireOk && !base.received.StartsWith(commandCounter + " OK ")) {
                throw new CodedException(311, "IMAP protocol error. " + base.received + ".");
            }
        }

        /// <summary>
        /// Builds "&lt;tag&gt; &lt;command&gt; [argument] [secondArgument] [{n}]", logs it, sends
        /// it and, when readResponse is set, reads replies until the tagged completion. Each
        /// untagged line is handed to the parser for the current action. A literal is sent after
        /// the first reply, followed by CRLF.
        /// </summary>
        private void IssueCommand(String command, String argument, String secondArgument, String literal, bool readResponse) {
            TextBuffer2 line = new TextBuffer2();
            TextBuffer2 logLine = new TextBuffer2();
            commandCounter++;
            String tag = StringUtil2.ToHex(commandCounter);
            line.Append(tag).Append(' ');
            line.Append(command);
            if (argument != null) {
                // An empty argument is sent as "" so the command keeps its argument count.
                line.Append(" ").Append(argument.Length > 0 ? argument : "\"\"");
            }

            if (secondArgument != null) {
                line.Append(" ");
                // For LOGIN with masking on, the logged line shows one asterisk per password
                // character, or two for an empty password, instead of the password itself.
                if (command.Equals("LOGIN") && GetMaskSensitive()) {
                    logLine.Append(line.ToString());
                    int maskLength = secondArgument.Length > 0 ? secondArgument.Length : 2;
                    for (int index = 0; index < maskLength; ++index) {
                        logLine.Append('*');
                    }
                }

                line.Append(secondArgument.Length > 0 ? secondArgument : "\"\"");
            }

            // A literal is announced as {n}, where n is its byte count under ArticleFormatter's
            // encoding; 5 bytes gives " {5}".
            if (literal != null) {
                int literalLength = ArticleFormatter.GetBytes(literal).Length;
                line.Append(" {").Append((object) literalLength).Append("}");
            }

            String text = line.ToString();
            if (command.Equals("LOGIN") && GetMaskSensitive()) {
                OnStatusText(0, logLine.ToString());
            }
            else {
                OnStatusText(0, text);
            }

            SendLine(text + "\r\n");
            // The first reply is read here. For a literal, that reply is the continuation that
            // must arrive before the literal data is sent.
            if (readResponse) {
                ReceiveUntilLine();
            }

            if (literal != null) {
                OnStatusText(1, base.received);
                OnStatusText(0, literal);
                SendLine(literal);
                SendAndWait(AuthenticatorSettings.CrLf);
            }

            // Loops until the tagged completion. Untagged "*" lines go to the parser for
            // currentAction, or to the SORT handling when subAction is ActionSort. A "+"
            // continuation returns only during connect, where authentication continues through
            // SendAuthLine. A tagged line returns on OK and throws 311 otherwise, and any other
            // line is skipped.
            while (readResponse) {
                OnStatusText(1, base.received);
                if (base.received.StartsWith("*")) {
                    if (subAction == ActionSort) {
                        switch (currentAction)
                        {
                            case 9:
                            {
                                searchResult = base.received;
                                break;
                            }

                            default:
                            {
                                // Turns "* SORT 3 1 2" into the message set "3,1,2", so the action
                                // that follows works on the sorted ids. A line that is not a SORT
                                // reply clears the set.
                                SetMessageSet(base.received.StartsWith("* SORT ") ? StringUtil2.Substring(base.received, 7).Replace(' ', ',') : "");
                                break;
                            }
                        }
                    }
                    else {
                        switch (currentAction)
                        {
                            case 1:
                            case 4:
                            case 5:
                            case 52:
                            {
                                ParseSelectResponse();
                                break;
                            }

                            case 9:
                            {
                                // During a search's per-id FETCH, FETCH lines become message info.
                                // Otherwise the SEARCH or SORT line is kept, and unsolicited FETCH
                                // or status lines do not replace it.
                                if (subAction == ActionFetchAfterSearch) {
                                    ParseFetchLine();
                                }
                                else if (!IsStatusResponse("FETCH")) {
                                    searchResult = base.received;
                                }

                                break;
                            }

                            case 15:
                            case 16:
                            {
                                ParseListResponse();
                                break;
                            }

                            case 19:
                            case 50:
                            {
                                ParseFetchLine();
                                break;
                            }

                            case 20:
                            {
                                ParseHeadersResponse();
                                break;
                            }

                            case 21:
                            case 22:
                            {
                                ParseTextResponse();
                                break;
                            }

                            case 31:
                            {
                                ParseAclResponse();
                                break;
                            }

                            case 51:
                            {
                                ParseMimePartHeaders();
                                break;
                            }

                            case 54:
                            {
                                // The raw untagged CAPABILITY line is kept whole; IsWrapped
                                // searches it for IDLE.
                                capabilities = base.received;
                                break;
                            }
                        }
                    }
                }
                else {
                    if (base.received.StartsWith("+")) {
                        if (currentAction == 2) {
                            return;
                        }
                    }
                    else if (base.received.StartsWith(tag)) {
                        if (base.received.StartsWith(tag + " OK ")) {
                            return;
                        }

                        throw new CodedException(311, "IMAP protocol error. " + base.received + ".");
                    }
                }

                ReceiveUntilLine();
            }
        }

        /// <summary>
        /// The RunCommand overloads always read the reply. IsWrapped and GetPort call IssueCommand
        /// directly when they must not wait.
        /// </summary>
        private void RunCommand(String command) {
            RunCommand(command, null, null, null);
        }

        private void RunCommand(String command, String argument) {
            RunCommand(command, argument, null, null);
        }

        private void RunCommand(String command, String argument, String secondArgument) {
            RunCommand(command, argument, secondArgument, null);
        }

        private void RunCommand(String command, String argument, String secondArgument, String literal) {
            IssueCommand(command, argument, secondArgument, literal, true);
        }

        /// <summary>
        /// mailboxSelected is set only after SELECT or EXAMINE succeed, and the connect action
        /// clears it.
        /// </summary>
        internal void RequireSelected() {
            if (!mailboxSelected) {
                throw new CodedException(314, "Please select a mailbox first.");
            }
        }

        /// <summary>
        /// A non-empty sortCriteria first replaces messageSet with the sorted ids, so the emptiness
        /// check applies to the sorted set.
        /// </summary>
        private void RequireMessageSet() {
            ResolveSortedSet();
            if (messageSet.Length == 0) {
                throw new CodedException(315, "MessageSet cannot be empty for this Action.");
            }
        }

        /// <summary>
        /// For example, "\Seen" becomes "(\Seen)". A value that already starts with "(" is returned
        /// as is.
        /// </summary>
        private String WrapInParens(String value) {
            if (value.StartsWith(OpenParen)) {
                return value;
            }

            return OpenParen + value + CloseParen;
        }

        /// <summary>
        /// With alwaysReturnUids, UID is added unless fetchOptions already mention it. The default
        /// list loses its final ")" and ends with "... BODYSTRUCTURE UID)".
        /// </summary>
        private String GetFetchItems() {
            if (!alwaysReturnUids) {
                return fetchOptions;
            }

            if (fetchOptions.IndexOf("UID") != -1) {
                return fetchOptions;
            }

            String items = fetchOptions;
            if (items.EndsWith(CloseParen)) {
                items = StringUtil2.Substring(items, 0, items.Length - 1);
            }

            items += " UID)";
            return items;
        }

        /// <summary>
        /// True when no action is running, which is also when RunAction will accept a new one.
        /// </summary>
        public bool IsIdle() {
            return currentAction == 0;
        }

        public void StartActionById(int action) {
            StartAction(action);
        }

        /// <summary>
        /// Sets effectiveSslMode to SslNone for the base connection. The connect action starts TLS
        /// itself according to GetSslStartMode.
        /// </summary>
        internal override void ComputeMode() {
            effectiveSslMode = SslNone;
        }

        private void StartAction(int action) {
            RunAction(action, "");
        }

        /// <summary>
        /// Runs one action; action 0 only closes the socket. Under lock (a) it refuses to start
        /// while another action runs, except during a raw IDLE (52), when any call just sends DONE
        /// and returns so the blocked IDLE command can complete. It connects first when
        /// GetSourceAddress() is false, then dispatches on the action. The finally block clears the
        /// busy state.
        /// </summary>
        private void RunAction(int action, String partIdValue) {
            if (action == 0) {
                CloseSocketOverride();
                return;
            }

            lock (a) {
                if (currentAction != 0 && action != 0 && currentAction != ActionIdleCommand) {
                    throw new CodedException(312, "Busy performing current action.");
                }

                if (currentAction == ActionIdleCommand) {
                    SendLine("DONE\r\n");
                    OnStatusText(0, "DONE");
                    return;
                }

                BeginReceive();
                // The nested connect runs while currentAction is still 0 and resets it in its own
                // finally block, so the outer action must be recorded after it. Connect and logout
                // do not trigger this nested connect.
                if (!GetSourceAddress() && action != 2 && action != 3) {
                    StartAction(2);
                }

                currentAction = action;
                subAction = 0;
            }

            try {
                SExpressionReader reader;
                String value = "";
                String items;
                String command;
                String criteria;
                String flagList;
                int lockState;
                Thread thread;
                bool greetingRead;
                int count;
                switch (action)
                {
                    case 1:
                    {
                        RunCommand("NOOP");
                        break;
                    }

                    // Raw IDLE saves the lock state and master thread and restores them around the
                    // command. Another thread can then call RunAction, which sees action 52 and
                    // sends DONE, and RunCommand here returns on the tagged OK.
                    case 52:
                    {
                        lockState = ((BaseCodec) this).IsFinished();
                        OnLock(0);
                        thread = masterThread;
                        FinishTimeout();
                        try {
                            RunCommand("IDLE");
                        } finally {
                            OnLock(lockState);
                            SetMasterThread(thread);
                        }

                        break;
                    }

                    // Connect opens the socket and reads the greeting unless already connected,
                    // then authenticates with the mechanism in state. mailboxSelected is cleared
                    // because a new session has no selected mailbox.
                    case 2:
                    {
                        if (!GetSourceAddress()) {
                            OnStatusText(2, "Connecting to IMAP server.");
                            mailboxSelected = false;
                            Abort();
                            greetingRead = false;
                            int sslMode = GetSslStartMode();
                            // Automatic mode on port 143 uses explicit TLS. Automatic mode on any
                            // other port starts TLS at once, as implicit mode does.
                            if (sslMode == SslAutomatic && GetMailboxSize() == DefaultPort) {
                                sslMode = SslExplicit;
                            }

                            switch (sslMode)
                            {
                                case 0:
                                {
                                    StartSsl();
                                    break;
                                }

                                // Explicit mode reads the greeting before starting TLS, and
                                // greetingRead keeps it from being read a second time below.
                                case 2:
                                {
                                    ReceiveUntilLine();
                                    greetingRead = true;
                                    OnStatusText(1, base.received);
                                    RunCommand("");
                                    StartSsl();
                                    break;
                                }

                                case 1:
                                {
                                    StartSsl();
                                    break;
                                }

                                case 3:
                                {
                                    break;
                                }
                            }

                            if (!greetingRead) {
                                ReceiveUntilLine();
                                OnStatusText(1, base.received);
                            }
                        }

                        switch (state)
                        {
                            case 0:
                            {
                                // LOGIN sends user and password as quoted strings. IssueCommand
                                // masks the password in the log when masking is enabled.
                                RunCommand("LOGIN", SExpressionReader.QuoteString(user, true), SExpressionReader.QuoteString(password, false));
                                break;
                            }

                            case 1:
                            {
                                // CRAM-MD5 takes the text after the first space of the challenge
                                // line, runs it through ComputeHmac with user and password, sends
                                // the result, and requires the tagged OK.
                                RunCommand("AUTHENTICATE CRAM-MD5");
                                String challenge = StringUtil2.Substring(base.received, base.received.IndexOf(" ") + 1);
                                string response = StringUtil2.ToLatin1String(ComputeHmac(StringUtil2.GetLatin1Bytes(challenge), user, password));
                                SendAuthLine(response, true);
                                break;
                            }

                            case 2:
                            {
                                RunCommand("AUTHENTICATE NTLM");
                                // NTLM takes two rounds: the first message is sent, then the
                                // server's challenge after the first space builds the second,
                                // which must end in OK.
                                SendAuthLine(NotifyGroupEntry("NTLM", user, password, GetRemoteHost(), ""), false);
                                SendAuthLine(NotifyGroupEntry("NTLM", user, password, GetRemoteHost(), StringUtil2.Substring(base.received, base.received.IndexOf(" "))), true);
                                break;
                            }

                            case 3:
                            case 4:
                            {
                                // PLAIN and SASL PLAIN send one credential line built from user,
                                // password and authorizationIdentity, which must end in OK.
                                RunCommand("AUTHENTICATE PLAIN");
                                BasicCredentialBuilder basicBuilder = new BasicCredentialBuilder();
                                basicBuilder.SetSecurityLevel(1);
                                SendAuthLine(basicBuilder.BuildCredentials(user, password, authorizationIdentity), true);
                                break;
                            }

                            case 7:
                            {
                                // XOAUTH2 sends the credentials on the AUTHENTICATE line. A "+ "
                                // reply means they were rejected: its base64 details are decoded
                                // for the error text, an empty line ends the exchange, and 311 is
                                // thrown.
                                BearerCredentialBuilder bearerBuilder = new BearerCredentialBuilder();
                                bearerBuilder.SetSecurityLevel(1);
                                RunCommand("AUTHENTICATE XOAUTH2", bearerBuilder.BuildCredentials(user, password, authorizationIdentity));
                                if (base.received.StartsWith("+ ")) {
                                    string details = StringUtil2.Substring(base.received, 2);
                                    details = details.Trim();
                                    details = StringUtil2.ToLatin1String(StringUtil2.DecodeBase64(details));
                                    SendAuthLine("\r\n", false);
                                    throw new CodedException(311, "IMAP protocol error.  Invalid SASL XOAUTH2 credentials. " + details + ".");
                                }

                                break;
                            }

                            case 5:
                            {
                                // DIGEST-MD5 uses the URI "imap/" plus the server. The challenge
                                // after the first space is parsed, the response is sent with its
                                // CRLFs removed, and an empty line answers the server's next step
                                // before OK is required.
                                DigestCredentialBuilder digestBuilder = new DigestCredentialBuilder();
                                digestBuilder.SetSecurityLevel(1);
                                digestBuilder.SetDigestUri("imap/" + GetMailServer());
                                RunCommand("AUTHENTICATE DIGEST-MD5");
                                digestBuilder.ParseChallenge(StringUtil2.Substring(base.received, base.received.IndexOf(" ") + 1));
                                String credentials = digestBuilder.BuildCredentials(user, password, authorizationIdentity);
                                SendAuthLine(credentials.Replace("\r\n", ""), false);
                                SendAuthLine("", true);
                                break;
                            }

                            case 6:
                            {
                                // GSSAPI uses the configured service principal name, or "IMAP4/"
                                // plus the remote host when none is set. The second line is built
                                // from the server's reply token.
                                RunCommand("AUTHENTICATE GSSAPI");
                                String servicePrincipal = GetKerberosSpn();
                                if (servicePrincipal == null || servicePrincipal.Length == 0) {
                                    servicePrincipal = "IMAP4/" + GetRemoteHost();
                                }

                                SendAuthLine(NotifyGroupEntry("Kerberos", user, password, servicePrincipal, ""), false);
                                SendAuthLine(BuildSignedToken(StringUtil2.Substring(base.received, base.received.IndexOf(" ") + 1), user), true);
                                break;
                            }
                        }

                        break;
                    }

                    // LOGOUT is sent only while connected, after which the connection is marked
                    // down regardless of the reply.
                    case 3:
                    {
                        if (GetSourceAddress()) {
                            RunCommand("LOGOUT");
                            OnStatusText(2, "Forcing disconnection from IMAP server.");
                            SetConnected(false);
                        }

                        break;
                    }

                    // Counts, flags and uidValidity are cleared and then refilled from the
                    // untagged replies. mailboxSelected becomes true only if SELECT returns OK,
                    // since a failure throws first.
                    case 4:
                    {
                        mailboxFlags = "";
                        count = recentCount = 0;
                        messageCount = count;
                        uidValidity = "";
                        RunCommand("SELECT", EncodeMailboxName(mailbox));
                        mailboxSelected = true;
                        break;
                    }

                    // Like SELECT, but uidValidity is left as it was, and the mailbox still counts
                    // as selected for later checks.
                    case 5:
                    {
                        mailboxFlags = "";
                        count = recentCount = 0;
                        messageCount = count;
                        RunCommand("EXAMINE", EncodeMailboxName(mailbox));
                        mailboxSelected = true;
                        break;
                    }

                    case 6:
                    {
                        RunCommand("CREATE", EncodeMailboxName(mailbox));
                        break;
                    }

                    case 7:
                    {
                        RunCommand("DELETE", EncodeMailboxName(mailbox));
                        break;
                    }

                    case 8:
                    {
                        RunCommand("RENAME", EncodeMailboxName(mailbox), EncodeMailboxName(newMailboxName));
                        break;
                    }

                    // Sends SEARCH, or SORT (criteria) charset when sortCriteria is set, where
                    // empty criteria become ALL and the charset defaults to UTF-8. The UID prefix
                    // is added under useUids or alwaysReturnUids. The result then either becomes
                    // bare id entries or one FETCH of fetchOptions per id, each parsed as message
                    // info.
                    case 9:
                    {
                        RequireSelected();
                        searchResult = "";
                        messageInfos.Clear();
                        command = "";
                        criteria = searchCriteria;
                        if (sortCriteria.Length > 0) {
                            string charset = GetCharset();
                            if (charset.Length == 0) {
                                charset = "UTF-8";
                            }

                            command = "SORT (" + sortCriteria + ") " + charset;
                            if (criteria.Length == 0) {
                                criteria = "ALL";
                            }
                        }
                        else {
                            command = "SEARCH";
                            criteria = PassThrough(criteria);
                        }

                        if (useUids || alwaysReturnUids) {
                            command = "UID " + command;
                        }

                        RunCommand(command, criteria);
                        if (skipFetchAfterSearch) {
                            // In id-only mode every message field is cleared, so the entries added
                            // below carry only ids.
                            messageSubject = messageContentType = messageContentEncoding = messageId = messageInReplyTo = messageNetId = messageFlags = messageFrom = messageSender = messageReplyTo = messageDate = messageDeliveryTime = gmailMessageId = gmailThreadId = gmailLabels = "";
                            SetMessageText("");
                            messageSize = 0;
                            messageHeaders.Clear();
                            recipients.Clear();
                            reader = new SExpressionReader(searchResult);
                            reader.ReadValue();
                            reader.ReadValue();
                            // Skips "*" and "SEARCH" or "SORT"; each remaining token is an id.
                            while ((value = reader.ReadValue()).Length > 0) {
                                messageId = value;
                                AddMessageEntry(messageId, "", "", "", "", 0, "", "", "");
                            }

                            messageId = "";
                            return;
                        }

                        reader = new SExpressionReader(searchResult);
                        reader.ReadValue();
                        reader.ReadValue();
                        subAction = ActionFetchAfterSearch;
                        String fetchCommand = useUids || alwaysReturnUids ? "UID FETCH" : "FETCH";
                        // One round trip per id: "* SEARCH 4 9" leads to FETCH 4 and then FETCH 9.
                        while ((value = reader.ReadValue()).Length > 0) {
                            RunCommand(fetchCommand, value, fetchOptions);
                        }

                        break;
                    }

                    // The message is the folded headers, a blank line and the decoded text. Flags
                    // become a parenthesized list, and appendDateTime is added quoted after them.
                    // The whole message is sent as a literal once the server's continuation
                    // arrives.
                    case 10:
                    {
                        RequireSelected();
                        string appendText = (messageHeaders.Size() > 0 ? BuildHeaderText(true) + "\r\n" : "") + GetDecodedText();
                        flagList = null;
                        if (messageFlags != null && messageFlags.Length > 0) {
                            flagList = WrapInParens(messageFlags);
                        }

                        if (appendDateTime != null && appendDateTime.Length > 0) {
                            if (flagList != null && flagList.Length > 0) {
                                flagList = flagList + " ";
                            }
                            else {
                                flagList = "";
                            }

                            if (!appendDateTime.StartsWith("\"")) {
                                flagList = flagList + "\"";
                            }

                            flagList = flagList + appendDateTime;
                            if (!appendDateTime.EndsWith("\"")) {
                                flagList = flagList + "\"";
                            }
                        }

                        RunCommand("APPEND", EncodeMailboxName(mailbox), flagList, appendText);
                        break;
                    }

                    // COPY sends messageSet and the encoded mailbox name, as UID COPY when useUids
                    // is set.
                    case 11:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        RunCommand(useUids ? "UID COPY" : "COPY", messageSet, EncodeMailboxName(mailbox));
                        break;
                    }

                    // Move is COPY followed by STORE +FLAGS (\Deleted) on the same set. If COPY
                    // fails, it throws before any message is marked.
                    case 26:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        RunCommand(useUids ? "UID COPY" : "COPY", messageSet, EncodeMailboxName(mailbox));
                        RunCommand(useUids ? "UID STORE" : "STORE", messageSet, "+FLAGS (\\Deleted)");
                        break;
                    }

                    // Marks messageSet \Deleted without expunging it.
                    case 27:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        RunCommand(useUids ? "UID STORE" : "STORE", messageSet, "+FLAGS (\\Deleted)");
                        break;
                    }

                    // CHECK, EXPUNGE and CLOSE take no arguments and require a selected mailbox.
                    case 12:
                    {
                        RequireSelected();
                        RunCommand("CHECK");
                        break;
                    }

                    case 13:
                    {
                        RequireSelected();
                        RunCommand("EXPUNGE");
                        break;
                    }

                    case 14:
                    {
                        RequireSelected();
                        RunCommand("CLOSE");
                        break;
                    }

                    // The list is cleared first, so it holds only this LIST's results, subject to
                    // mailboxLimit.
                    case 15:
                    {
                        mailboxes.Clear();
                        RunCommand("LIST \"\"", EncodeMailboxName(mailbox));
                        break;
                    }

                    case 16:
                    {
                        RunCommand("LSUB \"\"", EncodeMailboxName(mailbox));
                        break;
                    }

                    case 17:
                    {
                        RunCommand("SUBSCRIBE", EncodeMailboxName(mailbox));
                        break;
                    }

                    case 18:
                    {
                        RunCommand("UNSUBSCRIBE", EncodeMailboxName(mailbox));
                        break;
                    }

                    // The lists are cleared before the checks, so a failed check still leaves them
                    // empty.
                    case 19:
                    {
                        messageInfos.Clear();
                        ClearMessage();
                        RequireSelected();
                        RequireMessageSet();
                        items = GetFetchItems();
                        RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, items);
                        break;
                    }

                    case 20:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        // peekMode decides whether reading the headers can set \Seen;
                        // alwaysReturnUids wraps the items with UID.
                        items = peekMode ? "BODY.PEEK[HEADER]" : "RFC822.HEADER";
                        if (alwaysReturnUids) {
                            items = "(" + items + " UID)";
                        }

                        RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, items);
                        break;
                    }

                    // With a range, BODY.PEEK[]<origin.count> fetches whole-message bytes, where
                    // origin is partStart-1 and count is partEnd-partStart+1; partStart 5 and
                    // partEnd 10 give <4.6>. The range form always peeks.
                    case 21:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        if (partStart > 0 || partEnd > 0) {
                            items = "BODY.PEEK[]<" + (partStart == 0 ? 0 : partStart - 1) + "." + (partEnd > 0 ? partEnd - partStart + 1 : 0) + ">";
                        }
                        else {
                            items = peekMode ? "BODY.PEEK[TEXT]" : "RFC822.TEXT";
                        }

                        if (alwaysReturnUids) {
                            items = "(" + items + " UID)";
                        }

                        RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, items);
                        break;
                    }

                    // Fetches BODY[partId.MIME] so ParseMimeHeaders can pick up the part's
                    // encoding and charset. A part id is required, and partEnd must not be below
                    // partStart.
                    case 50:
                    {
                        RequireSelected();
                        if (partId.Length == 0 || partEnd < partStart) {
                            throw new CodedException(315, "A valid PartId is required for this Action.");
                        }

                        items = "BODY[" + partId + ".MIME]";
                        RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, items);
                        break;
                    }

                    // Fetches BODY[partId], or BODY.PEEK[partId] under peekMode, with the same
                    // optional byte range as the text fetch.
                    case 22:
                    {
                        RequireSelected();
                        if (partId.Length == 0 || partEnd < partStart) {
                            throw new CodedException(315, "A valid PartId is required for this Action.");
                        }

                        items = "BODY" + (peekMode ? ".PEEK" : "") + "[" + partId + "]";
                        if (partStart > 0 || partEnd > 0) {
                            items = items + "<" + (partStart == 0 ? 0 : partStart - 1) + "." + (partEnd > 0 ? partEnd - partStart + 1 : 0) + ">";
                        }

                        RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, items);
                        break;
                    }

                    // Sets, adds or removes flags through BuildStoreItems, which picks "", "+" or
                    // "-" from the action id.
                    case 23:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        RunCommand(useUids ? "UID STORE" : "STORE", messageSet, BuildStoreItems(ActionSetFlags));
                        break;
                    }

                    case 24:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        RunCommand(useUids ? "UID STORE" : "STORE", messageSet, BuildStoreItems(ActionAddFlags));
                        break;
                    }

                    case 25:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        RunCommand(useUids ? "UID STORE" : "STORE", messageSet, BuildStoreItems(ActionDeleteFlags));
                        break;
                    }

                    // The GETACL, DELETEACL and SETACL commands use the encoded mailbox name,
                    // while aclUser and aclRights are sent as given.
                    case 31:
                    {
                        RunCommand("GETACL", EncodeMailboxName(mailbox));
                        break;
                    }

                    case 32:
                    {
                        RunCommand("DELETEACL", EncodeMailboxName(mailbox), aclUser);
                        break;
                    }

                    case 33:
                    {
                        RunCommand("SETACL", EncodeMailboxName(mailbox), aclUser + " " + aclRights);
                        break;
                    }

                    // Fetches the MIME headers of partIdValue into mimePartHeaders; the field is
                    // cleared first, so a failed fetch leaves it empty.
                    case 51:
                    {
                        RequireSelected();
                        RequireMessageSet();
                        mimePartHeaders = "";
                        items = "BODY[" + partIdValue + ".MIME]";
                        RunCommand(useUids ? "UID FETCH" : "FETCH", messageSet, items);
                        break;
                    }

                    // The raw command text is sent after the tag with no quoting.
                    case 28:
                    {
                        RunCommand(rawCommand);
                        break;
                    }

                    case 54:
                    {
                        RunCommand("CAPABILITY");
                        break;
                    }
                }
            } finally {
                // The busy state is always cleared, even after an exception. A pending error with
                // code 201 also drops the connection, and text or part fetches close their output
                // streams.
                lock (a) {
                    currentAction = 0;
                    FinishTimeout();
                    subAction = 0;
                    if (((AuthenticatorSettings) this).o != null) {
                        if (((AuthenticatorSettings) this).o.GetCode() == 201) {
                            try {
                                ChangeConnection(false, false);
                            } catch (CodedException) {}
                        }

                        ((AuthenticatorSettings) this).y();
                    }

                    if (action == ActionFetchText || action == ActionFetchPart) {
                        CloseStreams();
                    }
                }
            }
        }

        /// <summary>
        /// For example, AddFlags with messageFlags "\Seen" gives "+FLAGS (\Seen)". With
        /// storeCommand "X-GM-LABELS" and storeFlags "a", DeleteFlags gives "-X-GM-LABELS (a)".
        /// </summary>
        private String BuildStoreItems(int action) {
            String items = "";
            if (action == ActionAddFlags) {
                items = items + "+";
            }
            else if (action == ActionDeleteFlags) {
                items = items + "-";
            }

            if (storeCommand.Length == 0) {
                items = items + "FLAGS " + WrapInParens(messageFlags);
            }
            else {
                items = items + storeCommand + " " + WrapInParens(storeFlags);
            }

            return items;
        }

        /// <summary>
        /// Quotes the name, then converts it with the codec when utf7MailboxNames is set. An
        /// IOException becomes a CodedException.
        /// </summary>
        private String EncodeMailboxName(String name) {
            name = SExpressionReader.QuoteString(name, true);
            if (utf7MailboxNames) {
                try {
                    name = codec.EncodeMailboxName(name);
                } catch (IOException ex) {
                    throw new CodedException(ex);
                }
            }

            return name;
        }

        /// <summary>
        /// Reverses the mailbox name conversion for names coming from LIST, LSUB, ACL and Gmail
        /// label replies.
        /// </summary>
        private String DecodeMailboxName(String name) {
            if (utf7MailboxNames) {
                try {
                    name = codec.DecodeMailboxName(name);
                } catch (IOException ex) {
                    throw new CodedException(ex);
                }
            }

            return name;
        }

        /// <summary>
        /// When sortCriteria is set, sends SORT over messageSet, or else searchCriteria, or else
        /// ALL, with subAction ActionSort. The "* SORT" reply then replaces messageSet: "UID SORT
        /// (DATE) UTF-8 1:10" answered by "* SORT 3 1 2" gives "3,1,2".
        /// </summary>
        private void ResolveSortedSet() {
            if (sortCriteria.Length > 0) {
                RequireSelected();
                searchResult = "";
                String criteriaList = (GetSortCriteria().StartsWith(OpenParen) ? "" : OpenParen) + sortCriteria + (GetSortCriteria().EndsWith(CloseParen) ? "" : CloseParen);
                String charset = GetCharset().Length > 0 ? GetCharset() : "UTF-8";
                String searchKeys = GetMessageSet().Length > 0 ? messageSet : searchCriteria.Length > 0 ? searchCriteria : "ALL";
                subAction = ActionSort;
                RunCommand(useUids ? "UID SORT" : "SORT", criteriaList + " " + charset + " " + searchKeys);
                subAction = 0;
            }
        }

        /// <summary>
        /// Joins the headers as "Name: value" lines ending in CRLF. fold wraps each one at 72
        /// columns through ArticleFormatter.
        /// </summary>
        internal String BuildHeaderText(bool fold) {
            String text = "";
            for (int index = 0; index < messageHeaders.Size(); ++index) {
                CertificateEntry2 header = (CertificateEntry2) messageHeaders.Get(index);
                if (fold) {
                    text = text + ArticleFormatter.FoldHeader(header.GetName() + ": ", header.GetValue(), 72) + "\r\n";
                }
                else {
                    text = text + header.GetName() + ": " + header.GetValue() + "\r\n";
                }
            }

            return text;
        }

        /// <summary>
        /// NIL and null give "". With autoDecodeHeaders, encoded words are decoded and the result
        /// unfolded; otherwise the raw value is kept.
        /// </summary>
        private String DecodeHeaderValue(String value) {
            value = NilToEmpty(value);
            if (value.Length <= 0) {
                return "";
            }

            if (autoDecodeHeaders) {
                return HeaderParser.Unfold(ArticleFormatter.DecodeWords(value));
            }

            return value;
        }

        /// <summary>
        /// Passes data to messageText through AppendOutput and clears the charset.
        /// </summary>
        public void AppendRaw(byte[] data) {
            AppendOutput(data, true);
        }

        /// <summary>
        /// Hands data to messageText through AssignAll. resetCharset clears the charset so
        /// GetDecodedText falls back to the default.
        /// </summary>
        public void AppendOutput(byte[] data, bool resetCharset) {
            messageText.AssignAll(data);
            if (resetCharset) {
                messageTextCharset = "";
            }
        }

        public byte[] GetOutputBytes() {
            return messageText.ToArray();
        }

        /// <summary>
        /// During IDLE, each line the base class completes goes to the listener together with a
        /// stop flag. If the listener sets the flag, GetPort ends IDLE; otherwise reading is
        /// re-armed. received is nulled so the same line is not delivered twice.
        /// </summary>
        public override void ProcessBytes(byte[] data, bool last) {
            base.ProcessBytes(data, last);
            if (currentAction == ActionIdle && base.received != null) {
                bool[] stopIdle = new bool[1];
                try {
                    RaiseMailboxFetch(base.received, stopIdle);
                } finally {
                    base.received = null;
                    if (stopIdle[0]) {
                        GetPort();
                    }
                    else {
                        SetUsePlatformClient(true);
                    }
                }
            }

            // While a literal chunk is being read, the remaining allowance shrinks by each block
            // received. At zero, SetUsePlatformClient(false) ends reading for that chunk.
            if (connection.GetMaxReadLength() > 0) {
                connection.SetMaxReadLength(connection.GetMaxReadLength() - data.Length);
                if (connection.GetMaxReadLength() == 0) {
                    SetUsePlatformClient(false);
                }
            }
        }

        /// <summary>
        /// The listener can set stopIdle[0] to end IDLE after this line.
        /// </summary>
        public void RaiseMailboxFetch(String message, bool[] stopIdle) {
            if (events != null) {
                events.mK(message, stopIdle);
            }
        }

        public override void OnDeliverSm(String description, int code, String text, String extra) {
            if (events != null) {
                events.Dh(description, code, text);
            }
        }

        public override void OnProgressStep(int direction) {
            if (events != null) {
                events.IJ(direction);
            }
        }

        public override void OnFinished(int direction) {
            if (events != null) {
                events.IX(direction);
            }
        }

        public void RaiseFolderEvent(String field, String value) {
            if (events != null) {
                events.mo(field, value);
            }
        }

        /// <summary>
        /// A nameless line extends the last header while the count is within headerLimit; a named
        /// line is stored only while below the limit. RaiseFolderEvent fires either way, so
        /// listeners still see headers that were not stored.
        /// </summary>
        private void AddHeader(String name, String value, bool unchanged) {
            if (name.Length == 0) {
                if (headerLimit == -1 || messageHeaders.Size() <= headerLimit) {
                    ((CertificateEntry2) messageHeaders.GetLast()).AppendContinuation(value, unchanged);
                }
            }
            else if (headerLimit == -1 || messageHeaders.Size() < headerLimit) {
                messageHeaders.Put(new CertificateEntry2(name, value));
            }

            RaiseFolderEvent(name, value);
        }

        /// <summary>
        /// Refreshes connection state through UpdateConnections before passing the text to the
        /// listener.
        /// </summary>
        public override void OnStatusText(int direction, String text) {
            UpdateConnections(0);
            if (events != null) {
                events.mh(direction, text);
            }
        }

        public void RaiseFlagEvent(String mailboxName, String identifier, String rights) {
            if (events != null) {
                events.DY(mailboxName, identifier, rights);
            }
        }

        /// <summary>
        /// The entry is stored only within mailboxLimit, where -1 is unlimited and 0 stores none,
        /// but the listener is told about every mailbox.
        /// </summary>
        public void AddMailboxEntry(String name, String delimiter, String flags) {
            if (mailboxLimit == -1 || (mailboxLimit > 0 && GetMailboxCount() < mailboxLimit)) {
                ServerEntry entry = new ServerEntry(name, delimiter, flags);
                mailboxes.Put(entry);
            }

            if (events != null) {
                events.DP(name, delimiter, flags);
            }
        }

        /// <summary>
        /// Stored within messageInfoLimit. The listener is not told while suppressEvents is set
        /// during a replayed FETCH line.
        /// </summary>
        public void AddMessageEntry(String id, String subject, String date, String from, String flags, long size, String gmailId, String threadId, String labels) {
            if (messageInfoLimit == -1 || (messageInfoLimit > 0 && GetMessageInfoCount() < messageInfoLimit)) {
                DirectoryEntryInfo info = new DirectoryEntryInfo(id, subject, date, from, flags, size, gmailId, threadId, labels);
                messageInfos.Put(info);
            }

            if (events != null && !suppressEvents) {
                events.G(id, subject, date, from, flags, size);
            }
        }

        /// <summary>
        /// Stored within messagePartLimit, and the listener is notified unless events are
        /// suppressed.
        /// </summary>
        public void AddPartEntry(String partNumber, long size, String contentType, String fileName, String encoding, String parameters, String multipartType, String contentId, String disposition) {
            if (messagePartLimit == -1 || (messagePartLimit > 0 && GetMessagePartCount() < messagePartLimit)) {
                SearchResultRecord part = new SearchResultRecord(partNumber, size, contentType, fileName, encoding, parameters, multipartType, contentId, disposition);
                messageParts.Put(part);
            }

            if (events != null && !suppressEvents) {
                events.n(partNumber, size, contentType, fileName, encoding, parameters, multipartType, contentId, disposition);
            }
        }

        /// <summary>
        /// The percentage comes from the progress tracker for direction, updated with position.
        /// </summary>
        public void RaiseProgress(int direction, int position, String text) {
            if (events != null) {
                events.RC(direction, position, progressTrackers[direction].UpdatePercent(position), text);
            }
        }

        /// <summary>
        /// Both IMAP NIL, in any case, and null become "".
        /// </summary>
        private String NilToEmpty(String value) {
            if (value == null || StringUtil2.EqualsIgnoreCase(value, "NIL")) {
                return "";
            }

            return value;
        }
    }
}
