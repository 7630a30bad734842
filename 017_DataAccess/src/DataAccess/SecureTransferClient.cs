/*
 * Runs a text command/reply session on top of SocketTransfer. Every command goes through
 * RunCommand into ExecuteCommand, and session.flags allows only one command at a time; each line
 * is sent with SendCommand, which checks the reply against a fixed prefix. Multi-line replies
 * arrive asynchronously: a command sets transferState, and WaitForTransfer pumps the transport
 * until OnDataIn, fed one line at a time, sets it back to 0. OnDataIn stores header lines through
 * AddHeader into session.encoder and headerRecords, and treats body lines as dot-stuffed data that
 * is counted, written to the output stream, optionally kept in session.decoder and raised as
 * transfer events. Errors found while handling data go to AssignError rather than being thrown,
 * and ExecuteCommand's finally block throws any PendingError once the command ends; Payload is the
 * lock object for shared state.
 */
using System;
using System.Collections;
using System.Threading;
using nsoftware.core;

namespace DataAccess
{
    /// <summary>
    /// Session client whose public methods start numbered commands, whose overrides receive
    /// transport callbacks, and which forwards events to an optional IPopEvents sink.
    /// </summary>
    internal sealed class SecureTransferClient : SocketTransfer
    {
        protected internal static byte[] MarkerBytes;
        protected internal static byte[] TerminatorBytes;
        private string timestamp;
        /// <summary>
        /// Phase of incoming data for OnDataIn: 0 ordinary replies, 1 header lines, 2 body lines, 3
        /// lines of number and size, 4 lines of number and identifier.
        /// </summary>
        private int transferState;
        private int messageCount;
        private long mailboxSize;
        private bool writeToStream;
        private string authOptions;
        private string currentHeader;
        /// <summary>
        /// Cached result of GetBuffer; 0 means not fetched yet, and SetTimeoutValue resets it to 0.
        /// </summary>
        private int messageSize;
        /// <summary>
        /// True when the next body chunk begins a new line, so that a leading dot can be recognised
        /// as stuffing or as the terminator.
        /// </summary>
        private bool atLineStart;
        /// <summary>
        /// When true, GetWorkerThread seeds Slots[1].Length with GetBuffer so that transfer
        /// percentages have a total to work from.
        /// </summary>
        private bool useMessageSize;
        /// <summary>
        /// Limit on stored headers; -1 means no limit.
        /// </summary>
        private int maxHeaders;
        /// <summary>
        /// Values of the two specially matched header names, each tagged 0 or 1 by
        /// TagScanner.AppendRecord; cleared at the start of each command 3.
        /// </summary>
        private ItemList headerRecords;
        /// <summary>
        /// Transformed raw value of the previous header line; AddHeader compares it when deciding
        /// how to join a continuation line.
        /// </summary>
        private string lastHeaderLine;
        private string headerText1;
        private string headerText2;
        private string headerText3;
        private string headerText4;
        private string defaultCharset;
        /// <summary>
        /// When true, a lone dot line ends the body only if the transport has no more pending data.
        /// </summary>
        private bool checkPendingData;
        /// <summary>
        /// When false, body bytes are not copied into session.decoder even if it exists.
        /// </summary>
        private bool collectData;
        private BufferedRecord.PopSession session;

        /// <summary>
        /// Registers the resource resolver before any decoded strings are produced, then builds the
        /// two byte markers once for all instances.
        /// </summary>
        static SecureTransferClient()
        {
            QueryNormalizer2.RegisterResourceResolver();
            MarkerBytes = StringDecoder.EncodeDefault(ResponseParser.DecodeStringFromTable(5, 851954617, '¢'));
            TerminatorBytes = StringDecoder.EncodeDefault(ResponseParser.DecodeStringFromTable(4, 851910551, '\u0089'));
        }

        /// <summary>
        /// Seeds every session field with its default, takes the event sink from the first argument
        /// when it implements IPopEvents, and sets the line terminator to CRLF. A failure in
        /// SetSessionValue(110) is swallowed, so construction never fails at that step, and
        /// EmptyState is set to 110 either way.
        /// </summary>
        public SecureTransferClient(object a, object b) : base(a, b)
        {
            this.session = new BufferedRecord.PopSession();
            this.timestamp = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ñ');
            this.session.flags = 0;
            this.transferState = 0;
            this.messageCount = 0;
            this.mailboxSize = 0L;
            this.session.timeout = 1;
            this.session.status = 0;
            this.writeToStream = false;
            this.session.host = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0008');
            this.session.userName = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0016');
            this.session.password = ResponseParser.DecodeStringAlternate(4, 333513046, 'N');
            this.authOptions = ResponseParser.DecodeStringAlternate(0, 333513042, 'õ');
            this.session.isSecure = true;
            this.currentHeader = ResponseParser.DecodeStringAlternate(1, 333513043, '\u008C');
            this.session.encoder = new ItemList();
            this.session.decoder = null;
            this.messageSize = 0;
            this.session.subject = null;
            this.atLineStart = false;
            this.useMessageSize = false;
            this.maxHeaders = -1;
            this.headerRecords = new ItemList();
            this.session.messageNumber = -1;
            this.lastHeaderLine = ResponseParser.DecodeStringAlternate(6, 333513044, '\u000F');
            this.headerText1 = ResponseParser.DecodeStringAlternate(5, 333513047, '¦');
            this.session.fromAddress = ResponseParser.DecodeStringAlternate(6, 333513044, '´');
            this.headerText2 = ResponseParser.DecodeStringAlternate(6, 333513044, 'Â');
            this.headerText3 = ResponseParser.DecodeStringAlternate(3, 333513041, 'º');
            this.headerText4 = ResponseParser.DecodeStringAlternate(7, 333513045, '×');
            this.session.toAddress = ResponseParser.DecodeStringAlternate(6, 333513044, 'P');
            this.defaultCharset = ResponseParser.DecodeStringAlternate(4, 333513046, 'å');
            this.checkPendingData = false;
            this.session.events = null;
            this.collectData = true;

            if (a is IPopEvents)
            {
                this.session.events = (IPopEvents) a;
            }

            this.SetPayload(DataChannelBase.CrLfBytes);
            try
            {
                this.SetSessionValue(110);
            }
            catch (AppException)
            {
            }
            this.EmptyState = 110;
        }
        /// <summary>
        /// Updates the event sink before the base class sees the new sinks, so that later events
        /// reach the replacement object.
        /// </summary>
        public override void SetEventSinks(object a)
        {
            if (a is IPopEvents)
            {
                this.session.events = (IPopEvents) a;
            }
            base.SetEventSinks(a);
        }
        public override void SetTimeout(int a)
        {
            // The value 6 also turns UseTls on before the base handles it; other values go
            // straight to the base.
            if (a == 6)
            {
                this.UseTls = true;
            }
            base.SetTimeout(a);
        }
        /// <summary>
        /// Reads or writes one configuration key. Each branch tests the key; if HasNoSeparator is
        /// true it returns the current value as text, otherwise it parses and stores the new value
        /// and returns a fixed reply. Keys that match no branch go to base.ReadValue.
        /// </summary>
        protected internal override string ReadValue(QueryParser a)
        {
            if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(10, 5, 675223469)))
            {
                if (a.HasNoSeparator())
                {
                    // maxHeaders is read back here; setting it applies from the next header on,
                    // because AddHeader checks it per line.
                    return SubExpressionWrapper.ToText<object>(this.maxHeaders, 'ƹ', 506) as string;
                }
                this.maxHeaders = a.GetCharCount();
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001B');
            }
            if (a.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851909611, '\u0095')))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(this.writeToStream, '͆', 773) as string;
                }
                this.writeToStream = a.ValidateTokens();
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001B');
            }
            if (a.ContainsValue(StringResolver.DecodeString(8L, null, 994088314, 0)))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(this.useMessageSize, 'ɍ', 526) as string;
                }
                this.useMessageSize = a.ValidateTokens();
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001B');
            }
            if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(1, 1116068826, 4)))
            {
                if (a.HasNoSeparator())
                {
                    // authOptions may be null, in which case a fixed fallback string is returned
                    // instead.
                    return this.authOptions ?? ResponseParser.DecodeStringAlternate(3, 333513041, 'Û');
                }
                this.authOptions = a.GetSourceText();
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001B');
            }
            if (a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079328120, 22, 2, 1L)))
            {
                if (a.HasNoSeparator())
                {
                    // This key maps to session.isSecure, read through GetPayload2 and written
                    // through SetIsSecure.
                    return SubExpressionWrapper.ToText<object>(this.GetPayload2(), 'ɼ', 575) as string;
                }
                this.SetIsSecure(a.ValidateTokens());
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001B');
            }
            if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116066228, 0)))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(this.collectData, '\r', 78) as string;
                }
                this.collectData = a.ValidateTokens();
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001B');
            }
            // Either of two keys sets defaultCharset; the value is also handed to the base, so
            // both layers store it.
            if (a.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851957639, ';')) || a.ContainsValue(ResponseParser.DecodeStringFromTable(8, 851944734, 'ï')))
            {
                if (!a.HasNoSeparator())
                {
                    this.defaultCharset = a.GetSourceValue();
                }
                return base.ReadValue(a);
            }
            if (a.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333560435, 'Ó')))
            {
                if (a.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(this.checkPendingData, 'ǔ', 407) as string;
                }
                this.checkPendingData = a.ValidateTokens();
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001B');
            }
            return base.ReadValue(a);
        }
        /// <summary>
        /// Runs command 1: opens the session if needed, authenticates according to AuthMode, then
        /// loads messageCount and mailboxSize.
        /// </summary>
        public void StopThreads()
        {
            this.RunCommand(1);
        }

        /// <summary>
        /// Runs command 4, which sends a command that carries session.timeout and then refreshes
        /// messageCount and mailboxSize.
        /// </summary>
        public void GetActive()
        {
            this.RunCommand(4);
        }

        /// <summary>
        /// Runs command 2, which sends a closing command when connected and always disconnects
        /// afterwards.
        /// </summary>
        public void GetStopRequested()
        {
            this.RunCommand(2);
        }
        /// <summary>
        /// Runs command 5, then puts defaultCharset back to its default.
        /// </summary>
        public override void InitializeState()
        {
            this.RunCommand(5);
            this.defaultCharset = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0001');
        }
        /// <summary>
        /// After the base refresh, transferState is set to 0 under the lock, which also releases
        /// any WaitForTransfer loop still waiting.
        /// </summary>
        public override void Refresh()
        {
            try
            {
                Monitor.Enter(this.Payload);
                base.Refresh();
                this.transferState = 0;
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
        }
        /// <summary>
        /// Sets the expected total for Slots[1] before command 3 starts. With useMessageSize it is
        /// the size from GetBuffer (which runs command 10 first), otherwise 0; OnDataIn then
        /// subtracts header bytes from this total.
        /// </summary>
        public void GetWorkerThread()
        {
            if (this.useMessageSize)
            {
                this.Slots[1].Length = this.GetBuffer();
            }
            else
            {
                this.Slots[1].Length = 0;
            }
            this.RunCommand(3);
        }
        /// <summary>
        /// Forces session.status to -1 for the duration of command 3, which selects the -1 branch
        /// when the command line is built; the finally block puts the previous status back even if
        /// the command throws.
        /// </summary>
        public void GetStatusText()
        {
            int status = this.session.status;
            this.session.status = -1;
            try
            {
                this.RunCommand(3);
            }
            finally
            {
                this.session.status = status;
            }
        }
        /// <summary>
        /// Runs command 7, which reads a listing of number and size lines through OnDataIn state 3.
        /// </summary>
        public void GetKeepAlive()
        {
            this.RunCommand(7);
        }

        /// <summary>
        /// Runs command 8, which reads a listing of number and identifier lines through OnDataIn
        /// state 4.
        /// </summary>
        public void GetStatusMessage()
        {
            this.RunCommand(8);
        }
        public string ParseNumber(string a)
        {
            return DateValue.ExtractParenthesizedDate(a) as string;
        }
        /// <summary>
        /// After the stream is set, HostName2 is given a fixed value only when a stream is present;
        /// command 3 and CompleteTransfer look at HostName2 before truncating the stream.
        /// </summary>
        public void SetOutputStream(ByteStream a)
        {
            this.SetStream(a);
            if (this.Stream != null)
            {
                this.HostName2 = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0019');
            }
        }
        /// <summary>
        /// Sends one line and reads its reply into base.DecodedText. A null argument sends nothing
        /// and only reads a reply; ExtractTimestamp uses this for the greeting. Both the sent line
        /// (unless null) and the reply are reported through OnStatus under the lock.
        /// </summary>
        private void SendCommand(string a)
        {
            if (a != null)
            {
                try
                {
                    Monitor.Enter(this.Payload);
                    this.OnStatus(0, a);
                }
                finally
                {
                    Monitor.Exit(this.Payload);
                }
            }
            this.SendText(a, DaemonDataSourceFactory.ResolveName('ò', 7, 1485138185, typeof(EvdeFen.Functions.COS)));
            try
            {
                Monitor.Enter(this.Payload);
                this.OnStatus(1, base.DecodedText);
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
            // A reply that does not match the expected prefix throws AppException 171 with the
            // reply text in the message, so every caller may assume DecodedText holds a reply that
            // passed this check.
            if (!StringMatcher3.Matches<string, string>(base.DecodedText, ResponseParser.DecodeStringFromTable(2, 851954622, '^'), 'v', '\u0016'))
            {
                throw new AppException(171, MelmeTro.core.ConnectionOption.DecodeString(9, 1116066219, 5) + base.DecodedText + TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.print), 6, 1094158632));
            }
        }
        /// <summary>
        /// Copies the values of six recognised header names from session.encoder into the
        /// per-header fields. Where a name occurs more than once, the last entry wins, because
        /// later matches overwrite earlier ones.
        /// </summary>
        private void ApplyHeaders()
        {
            for (int index = 0; index < this.session.encoder.CountItems(); index++)
            {
                KeyValueEntry header = (KeyValueEntry) this.session.encoder.GetValueAt(index);
                if (header.MatchesName(ReturnValueCommand.DecodeTableEntry(1079324757, 18, 6, 7L)))
                {
                    this.headerText1 = header.GetValue();
                }
                else if (header.MatchesName(DaemonDataSourceFactory.ResolveName('\u0088', 1, 1485114089, typeof(CbcCipher2))))
                {
                    this.session.fromAddress = header.GetValue();
                }
                else if (header.MatchesName(MelmeTro.core.ConnectionOption.DecodeString(14, 1116023043, 2)))
                {
                    this.headerText2 = header.GetValue();
                }
                else if (header.MatchesName(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0012', 278946244)))
                {
                    this.headerText3 = header.GetValue();
                }
                else if (header.MatchesName(nsoftware.IPWorks.ECertMgr.DecodeString(4, 5, 675237768)))
                {
                    this.headerText4 = header.GetValue();
                }
                else if (header.MatchesName(TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RealDbMultipleResultSet), 8, 1094186544)))
                {
                    this.session.toAddress = header.GetValue();
                }
            }
        }
        /// <summary>
        /// Resets all per-header fields and currentHeader to one shared value, empties the header
        /// list and creates a new session.decoder, so that body capture starts empty for the next
        /// item.
        /// </summary>
        private void ClearHeaders()
        {
            string empty = ResponseParser.DecodeStringAlternate(5, 333513047, '¿');
            this.session.toAddress = empty;
            this.headerText4 = empty;
            this.headerText3 = empty;
            this.headerText2 = empty;
            this.session.fromAddress = empty;
            this.headerText1 = empty;
            this.currentHeader = empty;
            NextMonthRange2.ClearList<ArrayList>(this.session.encoder, 'ǘ', 425);
            this.session.decoder = new ByteBuffer7();
        }
        /// <summary>
        /// Enables the transport and calls ScheduleCheck under the lock until OnDataIn or Refresh
        /// sets transferState to 0; the transport is disabled again only after the lock is
        /// released.
        /// </summary>
        private void WaitForTransfer()
        {
            try
            {
                Monitor.Enter(this.Payload);
                this.SetTransportEnabled(true);
                while (this.transferState != 0)
                {
                    this.ScheduleCheck();
                }
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
            this.SetTransportEnabled(false);
        }
        /// <summary>
        /// Sends the status command and parses its reply: messageCount is read from position 4 up
        /// to the space found from position 5, and mailboxSize from the text after that space.
        /// long.Parse throws FormatException if the size part is not numeric.
        /// </summary>
        private void RequestStatus()
        {
            this.SendCommand(ResponseParser.DecodeStringFromTable(3, 851910645, '¥'));
            int index = UploadSession.FindIndex<string>(base.DecodedText, ' ', 5, ';', 878);
            this.messageCount = execmodel.ExistsExecutor.Evaluate<string>(StringDecoder.Substring(base.DecodedText, 4, index), '³', '\u0086');
            this.mailboxSize = long.Parse(StringDecoder.SubstringFrom(base.DecodedText, index + 1));
        }
        /// <summary>
        /// Runs before every command: the base keep-alive step, a fresh Cursor and the configured
        /// charset, so header decoding state never carries over from an earlier command.
        /// </summary>
        internal void IsStateActive()
        {
            base.GetKeepAlive();
            this.Cursor.Reset();
            this.Cursor.SetDefaultCharset(this.defaultCharset);
        }
        public bool IsIdle()
        {
            // True only while no command is running, because ExecuteCommand stores the command
            // number in session.flags and clears it in its finally block.
            return (this.session.flags == 0);
        }
        public void RunCommand(int a)
        {
            this.ExecuteCommand(a);
        }
        /// <summary>
        /// Command 0 only flushes pending data and skips the busy check. Any other command throws
        /// AppException 174 if another one is running; otherwise it claims session.flags under the
        /// lock, runs its case, and in the finally block throws a PendingError and resets the
        /// session state.
        /// </summary>
        private void ExecuteCommand(int a)
        {
            if (a == 0)
            {
                this.FlushPending();
                return;
            }
            try
            {
                Monitor.Enter(this.Payload);
                if (this.session.flags != 0)
                {
                    throw new AppException(174, DaemonDataSourceFactory.ResolveName('Â', 0, 1485165946, typeof(CodecOptions)));
                }
                this.IsStateActive();
                this.session.flags = a;
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
            try
            {
                switch (a)
                {
                    case 1:
                        // Command 1 opens the session only when the base is not already in its
                        // complete state, so it can also authenticate on an existing connection.
                        if (!base.IsStateComplete())
                        {
                            this.OpenSession();
                        }
                        // An AuthMode outside 0 to 6 sends no credentials and goes straight to
                        // RequestStatus.
                        switch (this.AuthMode)
                        {
                            case 0:
                                this.SendCommand(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(4, 851934518, '\u0094'), this.session.userName, 94, 72));
                                this.SendCommand(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'h', 278946267), this.session.password, 468, 450));
                                break;

                            // The challenge is the reply text after a marker sequence;
                            // BuildMessage combines it with the user name and password, and the
                            // result is sent back as text.
                            case 1:
                            {
                                this.SendCommand(StringResolver.DecodeString(2L, null, 994089889, 6));
                                string challenge = StringDecoder.SubstringFrom(base.DecodedText, IndexEncoder.IndexOfSequence<string, string>(base.DecodedText, ReturnValueCommand.DecodeTableEntry(1079453766, 17, 1, 14L), 271, 272) + 1);
                                byte[] response = this.BuildMessage(StringDecoder.EncodeText(challenge), this.session.userName, this.session.password);
                                this.SendCommand(StringDecoder.DecodeDefault(response));
                                break;
                            }

                            // A three-line exchange: an opening command, then two ExecuteRequest
                            // responses, the second of which uses the text that follows a marker
                            // in the previous reply.
                            case 2:
                                this.SendCommand(ResponseParser.DecodeStringFromTable(0, 851910543, '\u007F'));
                                this.SendCommand(this.ExecuteRequest(ResponseParser.DecodeStringAlternate(3, 333513042, 'V'), this.session.userName, this.session.password, base.GetStoredPath(), ResponseParser.DecodeStringAlternate(1, 333513043, '¥')));
                                this.SendCommand(this.ExecuteRequest(ResponseParser.DecodeStringAlternate(4, 333513045, '¹'), this.session.userName, this.session.password, base.GetStoredPath(), StringDecoder.SubstringFrom(base.DecodedText, IndexEncoder.IndexOfSequence<string, string>(base.DecodedText, ReturnValueCommand.DecodeTableEntry(1079453765, 10, 2, 9L), 658, 653) + 1)));
                                break;

                            // Sends the user name together with ComputeDigest, which throws
                            // AppException 10000 when the greeting held no timestamp.
                            case 3:
                                this.SendCommand(EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(ResponseParser.DecodeStringFromTable(1, 851910530, 'S'), this.session.userName, ReturnValueCommand.DecodeTableEntry(1079453775, 2, 8, 12L), this.ComputeDigest(), '¬', '°'));
                                break;

                            case 4:
                            {
                                FormattedCommand command = new FormattedCommand();
                                command.SetPosition(1);
                                this.SendCommand(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('å', 7, 1485165712, typeof(CredentialUser)), command.Format(this.session.userName, this.session.password, this.authOptions), 995, 1013));
                                break;
                            }

                            // Builds a QueryCommand4 seeded with the stored path, sends the
                            // opening command, parses the challenge after a marker, formats the
                            // response from the credentials and authOptions, then replaces one
                            // substring before sending it.
                            case 5:
                            {
                                QueryCommand4 query = new QueryCommand4();
                                query.SetPosition(1);
                                query.SetOrderBy(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(4, 333560338, 'ý'), this.IsTransportEnabled(), 797, 779));
                                this.SendCommand(TDS.Core.TDS_Token.DecodeCachedString(typeof(ShellChannel2), 8, 1094147636));
                                query.ParseRecord(StringDecoder.SubstringFrom(base.DecodedText, IndexEncoder.IndexOfSequence<string, string>(base.DecodedText, ReturnValueCommand.DecodeTableEntry(1079453775, 29, 8, 2L), 68, 91) + 1));
                                string response = query.Format(this.session.userName, this.session.password, this.authOptions);
                                this.SendCommand(execmodel.CompilationResult.TargetRankComparator.Replace<string, string, string>(response, DaemonDataSourceFactory.ResolveName('\u001C', 0, 1485138190, typeof(WirePacket)), ResponseParser.DecodeStringAlternate(7, 333513045, 'Y'), 689, 692));
                                break;
                            }

                            case 6:
                            {
                                // This comes from base.GetStateKey, not the header accessor of the
                                // same name in this class; when it is not a string, or evaluates
                                // to zero, a value built from the stored path is used instead.
                                object domain = base.GetStateKey();
                                if (!(domain is string) || execmodel.ExistsExecutor.Evaluate<string>(domain as string, 'ʆ', 'ʲ') == 0)
                                {
                                    domain = QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('T', 0, 1485155785, typeof(DsaParametersDecoder)), base.GetStoredPath(), 356, 370);
                                }
                                this.SendCommand(MelmeTro.core.MIMEPart.DecodeString(null, 0, '%', 278946256));
                                this.SendCommand(this.ExecuteRequest(TDS.Core.TDS_Token.DecodeCachedString(typeof(MySqlDbInfo), 7, 1094158549), this.session.userName, this.session.password, domain as string, ResponseParser.DecodeStringAlternate(8, 333513050, 'ö')));
                                this.SendCommand(this.CompareIgnoreCase(StringDecoder.SubstringFrom(base.DecodedText, IndexEncoder.IndexOfSequence<string, string>(base.DecodedText, ReturnValueCommand.DecodeTableEntry(1079453766, 20, 1, 5L), 644, 667) + 1), this.session.userName));
                                break;
                            }
                        }
                        // Every successful authentication path ends by refreshing messageCount and
                        // mailboxSize.
                        this.RequestStatus();
                        break;

                    case 2:
                        if (base.IsStateComplete())
                        {
                            // The nested finally makes sure Connect(false) runs even when the
                            // closing command's reply fails the prefix check.
                            try
                            {
                                try
                                {
                                    Monitor.Enter(this.Payload);
                                    this.OnStatus(2, ResponseParser.DecodeStringAlternate(6, 333560351, '('));
                                }
                                finally
                                {
                                    Monitor.Exit(this.Payload);
                                }
                                this.SendCommand(StringResolver.DecodeString(3L, null, 994089933, 2));
                            }
                            finally
                            {
                                this.Connect(false);
                            }
                        }
                        break;

                    case 3:
                    {
                        // Command 3 clears earlier header results and builds its command line
                        // under the lock. Status -1 (set only by GetStatusText) adds an extra part
                        // derived from the command number, status 0 uses only timeout, and any
                        // positive status appends timeout and status.
                        NextMonthRange2.ClearList<ArrayList>(this.headerRecords, '4', 69);
                        string command;
                        try
                        {
                            Monitor.Enter(this.Payload);
                            this.ClearHeaders();
                            if (this.session.status == -1)
                            {
                                command = SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.ConnectionOption.DecodeString(0, 1116033766, 2), this.session.timeout, nsoftware.IPWorks.ECertMgr.DecodeString(a, 8, 675236264), 984, 975);
                            }
                            else if (this.session.status == 0)
                            {
                                command = MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(MelmeTro.core.ConnectionOption.DecodeString(6, 1116066257, 8), this.session.timeout, '\u0095', 199);
                            }
                            else
                            {
                                object[] parts = new object[4];
                                parts[0] = MelmeTro.core.ConnectionOption.DecodeString(6, 1116033772, 8);
                                parts[1] = this.session.timeout;
                                parts[2] = ReturnValueCommand.DecodeTableEntry(1079453775, 14, 8, 15L);
                                parts[3] = this.session.status;
                                command = ArrayJoiner.JoinValues(parts, 'ɉ', 'ȣ');
                            }
                        }
                        finally
                        {
                            Monitor.Exit(this.Payload);
                        }
                        this.SendCommand(command);
                        // From here on OnDataIn treats incoming lines as headers; byteCount
                        // restarts at 0 so body byte counts describe this item only.
                        this.transferState = 1;
                        this.session.byteCount = 0L;
                        // With writeToStream, header lines are written too, so the stream is
                        // truncated here before any line arrives; otherwise CompleteTransfer
                        // truncates it when the body starts. Truncation errors are reported and
                        // recorded, not thrown.
                        if (this.writeToStream)
                        {
                            if (execmodel.ExistsExecutor.Evaluate<string>(this.HostName2, '\t', '=') != 0)
                            {
                                try
                                {
                                    this.SetStreamLength(0L);
                                }
                                catch (AppException ex)
                                {
                                    this.ReportException(ex);
                                    this.AssignError(ex);
                                }
                            }
                            this.OnProgress(1);
                        }
                        // Blocks until the body terminator sets transferState to 0, then copies
                        // the recognised header values into their fields.
                        this.WaitForTransfer();
                        this.ApplyHeaders();
                        break;
                    }

                    case 4:
                        this.SendCommand(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultLoader), 5, 1094147623), this.session.timeout, 'k', 57));
                        this.RequestStatus();
                        break;

                    case 5:
                        this.SendCommand(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'D', 278951981));
                        break;

                    case 6:
                        // The text in session.host is sent as a command line only when it
                        // evaluates above zero; otherwise command 6 sends nothing.
                        if (execmodel.ExistsExecutor.Evaluate<string>(this.session.host, 'ę', 'ĭ') > 0)
                        {
                            this.SendCommand(this.session.host);
                        }
                        break;

                    case 7:
                        this.SendCommand(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ã', 278926718));
                        // Listing replies are parsed line by line in OnDataIn state 3 until a line
                        // fails to parse.
                        this.transferState = 3;
                        this.WaitForTransfer();
                        break;

                    case 8:
                        this.SendCommand(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'ë', 278946341));
                        // Like command 7, but the lines are parsed in state 4, with an identifier
                        // string instead of a size.
                        this.transferState = 4;
                        this.WaitForTransfer();
                        break;

                    case 9:
                        this.RequestStatus();
                        break;

                    // Commands 10 and 11 only send a line carrying session.timeout; GetBuffer and
                    // TryInitialize parse the reply themselves.
                    case 10:
                        this.SendCommand(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(ResponseParser.DecodeStringAlternate(8, 333560366, 'ð'), this.session.timeout, 'ʿ', 749));
                        break;

                    case 11:
                        this.SendCommand(MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(ResponseParser.DecodeStringFromTable(2, 851910553, 'ú'), this.session.timeout, 'Z', 8));
                        break;
                }
            }
            finally
            {
                Monitor.Enter(this.Payload);
                try
                {
                    try
                    {
                        if (this.PendingError != null)
                        {
                            // For error code 201, pending results are flushed first, and a failure
                            // of that flush is ignored so that the original error is still thrown.
                            if (this.PendingError.GetCode() == 201)
                            {
                                try
                                {
                                    this.FlushResults(false, true);
                                }
                                catch (AppException)
                                {
                                }
                            }
                            this.ThrowPendingError();
                        }
                    }
                    finally
                    {
                        // The inner finally clears session.flags and resets the base session even
                        // when ThrowPendingError throws, so a failed command never leaves the
                        // client busy.
                        this.session.flags = 0;
                        base.ResetSession();
                    }
                }
                finally
                {
                    Monitor.Exit(this.Payload);
                }
            }
        }
        internal override void UpdateChunkSize()
        {
            this.ProtocolVersion = 3;
        }
        /// <summary>
        /// Resets the counters and timestamp, reports status, starts the worker and clears the
        /// per-item caches. The greeting is then read once: mode 2 reads it before its extra
        /// command, and the started flag stops it being read again. Modes 0 and 1 call GetPayload
        /// first, with mode 0 skipping that call when GetCount returns 110.
        /// </summary>
        private void OpenSession()
        {
            this.messageCount = 0;
            this.mailboxSize = 0L;
            this.timestamp = null;
            this.OnStatus(2, MelmeTro.Formatters.toitalic.DecodeString(991499854, 'S', 5));
            base.PumpWorker();
            this.SetTimeoutValue(1);
            bool started = false;
            switch (base.GetMode2())
            {
                case 0:
                    if (base.GetCount() != 110)
                    {
                        this.GetPayload();
                    }
                    break;

                case 1:
                    this.GetPayload();
                    break;

                case 2:
                    this.ExtractTimestamp();
                    started = true;
                    this.SendCommand(ReturnValueCommand.DecodeTableEntry(1079325164, 19, 3, 12L));
                    this.GetPayload();
                    break;
            }
            if (!started)
            {
                this.ExtractTimestamp();
            }
        }

        /// <summary>
        /// Reads the greeting through SendCommand(null), which also checks the greeting's prefix.
        /// The timestamp is taken from the found marker to the end of the text; when no marker is
        /// found it stays null.
        /// </summary>
        private void ExtractTimestamp()
        {
            this.SendCommand(null);
            int index = IndexEncoder.IndexOfSequence<string, string>(base.DecodedText, nsoftware.IPWorks.ECertMgr.DecodeString(9, 6, 675264711), 302, 305);
            if (index > -1)
            {
                this.timestamp = StringDecoder.SubstringFrom(base.DecodedText, index);
            }
        }
        /// <summary>
        /// Concatenates the timestamp and password and passes the result through DecryptText with
        /// mode 6 and then mode 8; without a timestamp from the greeting it throws instead.
        /// </summary>
        private string ComputeDigest()
        {
            if (this.timestamp == null)
            {
                throw new AppException(10000, MelmeTro.core.ConnectionOption.DecodeString(5, 1116066249, 8));
            }
            return StringDecoder.DecryptText(8, StringDecoder.DecryptText(6, QueryPreparationStatement.ConcatenateValues<string, string>(this.timestamp, this.session.password, 605, 587)));
        }
        public void SetIsSecure(bool a)
        {
            this.session.isSecure = a;
        }

        public bool GetPayload2()
        {
            return this.session.isSecure;
        }
        /// <summary>
        /// Returns the live headerRecords list, which the next command 3 clears.
        /// </summary>
        public ItemList Close()
        {
            return this.headerRecords;
        }

        public string IsTransportEnabled()
        {
            return base.GetStoredPath();
        }
        public void SetStoredPath(string a)
        {
            this.OpenTarget(a);
        }
        public int IsConnected7()
        {
            return base.GetCount();
        }
        public void SetPort(int a)
        {
            this.SetSessionValue(a);
        }

        public string ReadText()
        {
            return (string) this.session.userName;
        }
        /// <summary>
        /// A null user name is replaced by a fixed fallback string, so session.userName is never
        /// null after this call; SetLocalName does the same for the password.
        /// </summary>
        public void SetStateText(string a)
        {
            this.session.userName = (a == null) ? ResponseParser.DecodeStringAlternate(7, 333513045, '3') : a;
        }
        public string ReadResponse2()
        {
            return (string) this.session.password;
        }
        public void SetLocalName(string a)
        {
            this.session.password = (a == null) ? ResponseParser.DecodeStringAlternate(8, 333513050, '\u0018') : a;
        }
        /// <summary>
        /// Returns a fixed string when not connected. Otherwise the first call runs command 11 and
        /// caches the reply text after the first space found from position 4. On failure the error
        /// is recorded and a fallback string is returned, and nothing is cached, so the next call
        /// tries again.
        /// </summary>
        public string TryInitialize()
        {
            if (!base.IsStateComplete())
            {
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'P');
            }
            if (this.session.subject == null)
            {
                try
                {
                    this.ExecuteCommand(11);
                    this.session.subject = StringDecoder.SubstringFrom(base.DecodedText, UploadSession.FindIndex<string>(base.DecodedText, ' ', 4, 'Ľ', 301) + 1);
                }
                catch (Exception ex)
                {
                    this.AssignError(new AppException(ex));
                    return ResponseParser.DecodeStringAlternate(5, 333513047, 'í');
                }
            }
            return this.session.subject;
        }
        public int Close2()
        {
            return this.messageCount;
        }
        /// <summary>
        /// Runs command 9 to refresh the status. A failure is recorded rather than thrown, so the
        /// last known mailboxSize is returned.
        /// </summary>
        public long GetUserName()
        {
            try
            {
                this.ExecuteCommand(9);
            }
            catch (Exception ex)
            {
                this.AssignError(new AppException(ex));
            }
            return this.mailboxSize;
        }

        public int ReadResponse()
        {
            return this.session.timeout;
        }
        /// <summary>
        /// Values below 1 are clamped to 1 (0 or -5 both become 1). Selecting a value also drops
        /// the cached headers, body buffer, size and subject, so accessors fetch them again for the
        /// new value.
        /// </summary>
        public void SetTimeoutValue(int a)
        {
            try
            {
                Monitor.Enter(this.Payload);
                int num = (a < 1) ? 1 : a;
                this.session.timeout = num;
                NextMonthRange2.ClearList<ArrayList>(this.session.encoder, 'ǫ', 410);
                this.session.decoder = null;
                this.messageSize = 0;
                this.session.subject = null;
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
        }
        /// <summary>
        /// Returns 0 when not connected. Otherwise the first call runs command 10 and parses the
        /// reply text after the first space found from position 4. Errors are recorded and leave
        /// the cache at 0, so a later call retries.
        /// </summary>
        public int GetBuffer()
        {
            if (!base.IsStateComplete())
            {
                return 0;
            }
            if (this.messageSize == 0)
            {
                try
                {
                    this.ExecuteCommand(10);
                    this.messageSize = execmodel.ExistsExecutor.Evaluate<string>(StringDecoder.SubstringFrom(base.DecodedText, UploadSession.FindIndex<string>(base.DecodedText, ' ', 4, 'Œ', 322) + 1), 'Ʒ', 'Ƃ');
                }
                catch (Exception ex)
                {
                    this.AssignError(new AppException(ex));
                }
            }
            return this.messageSize;
        }
        public int GetStoredPath()
        {
            return this.session.status;
        }
        /// <summary>
        /// Negative values are stored as 0 (SetStatus(-3) gives 0), so the -1 branch of command 3
        /// is reachable only through GetStatusText.
        /// </summary>
        public void SetStatus(int a)
        {
            this.session.status = (a > 0) ? a : 0;
        }
        public bool GetContext()
        {
            return this.writeToStream;
        }

        public void SetWriteToStream(bool a)
        {
            this.writeToStream = a;
        }
        /// <summary>
        /// Stores the host text (with a fallback for null) and sends it at once through command 6,
        /// which throws AppException 174 if another command is running.
        /// </summary>
        public void SetHost(string a)
        {
            this.session.host = (a == null) ? ResponseParser.DecodeStringAlternate(1, 333513043, 'X') : a;
            this.ExecuteCommand(6);
        }
        /// <summary>
        /// Takes the list reference under the lock but returns the same list object that AddHeader
        /// keeps appending to.
        /// </summary>
        public ItemList GetCount()
        {
            ItemList list;
            try
            {
                Monitor.Enter(this.Payload);
                list = this.session.encoder;
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
            return list;
        }
        public string IsReady()
        {
            string text;
            try
            {
                Monitor.Enter(this.Payload);
                // Without a decoder a fixed string is returned. When GetAllText throws
                // AppException, for example during charset conversion, ToText is used instead.
                if (this.session.decoder == null)
                {
                    text = ResponseParser.DecodeStringAlternate(1, 333513043, '÷');
                }
                else
                {
                    try
                    {
                        text = this.session.decoder.GetAllText();
                    }
                    catch (AppException)
                    {
                        text = this.session.decoder.ToText();
                    }
                }
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
            return text;
        }
        /// <summary>
        /// Builds one text from all stored headers: a name is added with its separator only when it
        /// evaluates above zero, and every entry's value is followed by a terminator.
        /// </summary>
        public string IsHandshakeDone()
        {
            string text = ResponseParser.DecodeStringAlternate(2, 333513040, 'Í');
            for (int index = 0; index < this.session.encoder.CountItems(); index++)
            {
                KeyValueEntry header = (KeyValueEntry) this.session.encoder.GetItem(index);
                if (execmodel.ExistsExecutor.Evaluate<string>(header.GetName(), 'ȵ', 'ȁ') > 0)
                {
                    text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(text, header.GetName(), ResponseParser.DecodeStringFromTable(6, 851956688, 'ç'), 'Ϊ', 960);
                }
                text = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453761, 21, 6, 6L), header.GetValue(), DaemonDataSourceFactory.ResolveName('¹', 3, 1485138189, typeof(ItemFormatter)), 'ǐ', 'ǌ');
            }
            return text;
        }
        /// <summary>
        /// Returns the raw captured body bytes, or EmptyBytes when no decoder exists, for example
        /// before command 3 or after SetTimeoutValue.
        /// </summary>
        public byte[] InitializeSession()
        {
            if (this.session.decoder != null)
            {
                return this.session.decoder.ToArray();
            }
            return DataChannelBase.EmptyBytes;
        }
        public string IsActive5()
        {
            return (string) this.headerText1;
        }
        public string ResetSession()
        {
            return (string) this.session.fromAddress;
        }
        public string CloseLog()
        {
            return (string) this.headerText2;
        }
        public string GetStateKey()
        {
            return (string) this.headerText3;
        }
        public string CanCommit()
        {
            return (string) this.headerText4;
        }
        public string GetServerName2()
        {
            return (string) this.session.toAddress;
        }
        public override void OnConnectionStatus(string a, int b, string c, string d)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireConnectionStatus(a, b, c);
        }
        /// <summary>
        /// A zero code only reports status; any other code records AppException 172, which
        /// ExecuteCommand throws once the running command ends.
        /// </summary>
        public override void OnConnected(int a, string b)
        {
            if (a == 0)
            {
                this.OnStatus(2, MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u008C', 278952036));
            }
            else
            {
                this.AssignError(new AppException(172, nsoftware.IPWorks.ECertMgr.DecodeString(11, 2, 675246433)));
            }
        }
        public override void OnDisconnected(int a, string b)
        {
            if (a == 0)
            {
                this.OnStatus(2, ReturnValueCommand.DecodeTableEntry(1079327334, 15, 5, 2L));
            }
            else
            {
                this.AssignError(new AppException(172, nsoftware.IPWorks.ECertMgr.DecodeString(15, 6, 675246437)));
            }
        }
        /// <summary>
        /// Switches from headers to body: truncates the stream if header lines were not written to
        /// it, marks the next chunk as a line start, enters state 2 and signals the start of the
        /// transfer. messageNumber is set to -1 so that no body line can join the last header.
        /// </summary>
        private void CompleteTransfer()
        {
            if (!this.writeToStream && execmodel.ExistsExecutor.Evaluate<string>(this.HostName2, '\u0018', ',') != 0)
            {
                try
                {
                    this.SetStreamLength(0L);
                }
                catch (AppException ex)
                {
                    this.ReportException(ex);
                    this.AssignError(ex);
                }
            }
            this.atLineStart = true;
            this.transferState = 2;
            this.OnProgress(1);
            this.session.messageNumber = -1;
            this.lastHeaderLine = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0093');
        }
        /// <summary>
        /// Receives one chunk; b is true when the chunk ends a line. A lone dot line during the
        /// header phase first switches to the body, and the same chunk then reaches the body case
        /// as its terminator: with transferState 1, a = [46] and b true, CompleteTransfer sets
        /// state 2 and atLineStart, and case 2 ends the transfer.
        /// </summary>
        public override void OnDataIn(byte[] a, bool b)
        {
            if (this.transferState == 1 && b && a.Length == 1 && a[0] == 46)
            {
                this.CompleteTransfer();
            }
            switch (this.transferState)
            {
                case 0:
                    base.OnDataIn(a, b);
                    return;

                case 1:
                {
                    // Header lines reach the stream and the body buffer only when writeToStream is
                    // set. A partial line (b false) is only written, never parsed as a header.
                    if (this.writeToStream)
                    {
                        try
                        {
                            this.WriteAll(a, b ? DataChannelBase.CrLfBytes : DataChannelBase.EmptyBytes);
                        }
                        catch (AppException ex)
                        {
                            this.ReportException(ex);
                            this.AssignError(ex);
                        }
                        if (this.session.decoder != null && this.collectData)
                        {
                            this.session.decoder.WriteAll(a).WriteBuffer(b ? DataChannelBase.CrLfBytes : DataChannelBase.EmptyBytes);
                        }
                    }
                    if (!b)
                    {
                        return;
                    }
                    // An empty complete line ends the headers; only the terminator's length is
                    // subtracted from the expected total, and only when the total is large enough.
                    if (a.Length == 0)
                    {
                        if (this.Slots[1].Length >= base.GetPayload2().Length)
                        {
                            this.Slots[1].Length -= base.GetPayload2().Length;
                        }
                        this.CompleteTransfer();
                        return;
                    }
                    // Each header line takes its length plus the terminator length from the
                    // expected body total: with 1000 expected, a 20-byte line and a 2-byte
                    // terminator leave 978. The subtraction is skipped when it would go below
                    // zero.
                    if (this.Slots[1].Length >= (a.Length + base.GetPayload2().Length))
                    {
                        this.Slots[1].Length -= a.Length + base.GetPayload2().Length;
                    }
                    string line = StringDecoder.DecodeAll(a);
                    string name = QueryParser3.Normalize(line);
                    string value = QueryParser3.Unquote(line);
                    string rawValue = value;
                    // AddHeader receives both the decoded value and the raw value; the raw one is
                    // used to decide how continuation lines are joined.
                    if (this.session.isSecure)
                    {
                        value = this.Cursor.DecodeHeaderValue(value);
                    }
                    this.AddHeader(name, value, rawValue);
                    if (execmodel.ExistsExecutor.Evaluate<string>(name, 'ˉ', '˽') > 0)
                    {
                        if (StringDecoder.EqualsIgnoreCase(name, MelmeTro.core.ConnectionOption.DecodeString(7, 1116033576, 6)))
                        {
                            TagScanner.AppendRecord(this.headerRecords, value, 0);
                        }
                        else if (StringDecoder.EqualsIgnoreCase(name, nsoftware.IPWorks.ECertMgr.DecodeString(15, 7, 675282697)))
                        {
                            TagScanner.AppendRecord(this.headerRecords, value, 1);
                        }
                    }
                    else if (execmodel.ExistsExecutor.Evaluate<string>(value, 'Ϣ', 'ϖ') > 0 && this.session.messageNumber > -1)
                    {
                        try
                        {
                            KeyValueEntry header = (KeyValueEntry) this.session.encoder.GetItem(this.session.messageNumber);
                            if (StringDecoder.EqualsIgnoreCase(MelmeTro.core.ConnectionOption.DecodeString(3, 1116033579, 5), header.GetName()))
                            {
                                TagScanner.AppendRecord(this.headerRecords, header.GetValue(), 0);
                            }
                            else if (StringDecoder.EqualsIgnoreCase(nsoftware.IPWorks.ECertMgr.DecodeString(11, 8, 675282694), header.GetName()))
                            {
                                TagScanner.AppendRecord(this.headerRecords, header.GetValue(), 1);
                            }
                        }
                        catch (AppException ex)
                        {
                            this.ReportException(ex);
                            this.AssignError(ex);
                        }
                    }
                    // currentHeader changes only on lines that have a name, so continuation lines
                    // of the matched header are also passed to ParseContentType and update the
                    // decoder's encoding.
                    if (execmodel.ExistsExecutor.Evaluate<string>(name, 'Σ', 'Η') > 0)
                    {
                        this.currentHeader = name;
                    }
                    if (StringDecoder.EqualsIgnoreCase(this.currentHeader, ResponseParser.DecodeStringFromTable(5, 851952686, '\u001B')))
                    {
                        this.Cursor.ParseContentType(value);
                        if (this.session.decoder != null)
                        {
                            this.session.decoder.SetEncoding(this.Cursor.GetCharset());
                        }
                    }
                    return;
                }

                case 2:
                {
                    int length = a.Length;
                    // A leading dot at a line start is removed; a dot with nothing after it ends
                    // the body. For a complete line "..abc", the data becomes ".abc" and byteCount
                    // grows by 4 + 2.
                    if (this.atLineStart && length > 0 && a[0] == 46)
                    {
                        length--;
                        if (length == 0)
                        {
                            // With checkPendingData set and more data waiting, a lone dot does not
                            // end the transfer: the line goes on as received while byteCount adds
                            // only the terminator.
                            if (!this.checkPendingData || !this.transport.HasPendingData())
                            {
                                base.GetStatusMessage();
                                this.OnEnd(1);
                                // Setting state 0 lets WaitForTransfer return once OnEnd has been
                                // raised.
                                this.transferState = 0;
                                NetworkUtilities.DisposeObject(this.Payload);
                                return;
                            }
                        }
                        else
                        {
                            byte[] source = a;
                            a = new byte[length];
                            TimeHelper.CopyBlock(source, 1, a, 0, length);
                        }
                    }
                    this.atLineStart = b;
                    // Each complete line adds 2 to byteCount whatever terminator bytes are
                    // written, so byteCount measures the line-terminated form of the body.
                    this.session.byteCount += length;
                    if (b)
                    {
                        this.session.byteCount += 2L;
                    }
                    try
                    {
                        this.WriteAll(a, b ? DataChannelBase.CrLfBytes : DataChannelBase.EmptyBytes);
                    }
                    catch (AppException ex)
                    {
                        this.ReportException(ex);
                        this.AssignError(ex);
                    }
                    if (this.session.decoder != null && this.collectData)
                    {
                        this.session.decoder.WriteAll(a).WriteBuffer(b ? DataChannelBase.CrLfBytes : DataChannelBase.EmptyBytes);
                    }
                    // When the Cursor has a charset, the event receives re-encoded text while the
                    // stream and decoder keep the original bytes.
                    if (execmodel.ExistsExecutor.Evaluate<string>(this.Cursor.GetCharset(), '˺', 'ˎ') > 0)
                    {
                        a = StringDecoder.EncodeText(this.Cursor.DecodeBytes(a));
                    }
                    this.RaiseTransfer(1, this.session.byteCount, a, b);
                    return;
                }

                case 3:
                {
                    // Each listing line is split at its first space into a number and a size. Any
                    // parse failure sets state 0, which ends the listing and releases
                    // WaitForTransfer.
                    string text = this.Cursor.DecodeBytes(a);
                    int index = Sha256Variant.IndexOfChar<string>(text, ' ', 760, 654);
                    try
                    {
                        int number = execmodel.ExistsExecutor.Evaluate<string>(StringDecoder.Substring(text, 0, index), 'Ɖ', 'Ƽ');
                        int size = execmodel.ExistsExecutor.Evaluate<string>(StringDecoder.SubstringFrom(text, index + 1), '¥', '\u0090');
                        this.RaiseMessageList(number, size);
                    }
                    catch (Exception)
                    {
                        this.transferState = 0;
                    }
                    return;
                }

                case 4:
                {
                    string text = this.Cursor.DecodeBytes(a);
                    int index = Sha256Variant.IndexOfChar<string>(text, ' ', 809, 863);
                    try
                    {
                        int number = execmodel.ExistsExecutor.Evaluate<string>(StringDecoder.Substring(text, 0, index), 'ů', 'Ś');
                        string uniqueId = StringDecoder.SubstringFrom(text, index + 1);
                        this.RaiseMessageList(number, uniqueId);
                    }
                    catch (Exception)
                    {
                        this.transferState = 0;
                    }
                    return;
                }
            }
        }
        public override void OnProgress(int a)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireStartTransfer(a);
        }
        /// <summary>
        /// Reports progress for slot a, with the percentage computed by Slots[a].GetPercentDone
        /// from the running byte count b.
        /// </summary>
        public void RaiseTransfer(int a, long b, byte[] c, bool d)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireTransfer(a, b, this.Slots[a].GetPercentDone(b), c, d);
        }
        public override void OnData(int a, long b, byte[] c)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireTransfer(a, b, this.Slots[a].GetPercentDone(b), c, false);
        }
        public override void OnEnd(int a)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireEndTransfer(a);
        }
        public override void FireError(int a, string b)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireError(a, b);
        }
        public void RaiseMessageList(int a, int b)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireMessageList(a, ResponseParser.DecodeStringAlternate(0, 333513042, 'O'), b);
        }
        public void RaiseMessageList(int a, string b)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireMessageList(a, b, 0);
        }
        public override void OnStatus(int a, string b)
        {
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FirePITrail(a, b);
        }
        /// <summary>
        /// Stores one header line. An empty name with a current header continues that header; the
        /// limit check uses &lt;= because the header is already counted. A named line is added only
        /// while the count is below maxHeaders and becomes the current header. With maxHeaders 2
        /// and two headers stored, a third named line is refused.
        /// </summary>
        public void AddHeader(string a, string b, string c)
        {
            if (execmodel.ExistsExecutor.Evaluate<string>(a, '̷', '̃') == 0 && this.session.messageNumber > -1 && (this.maxHeaders == -1 || this.session.encoder.CountItems() <= this.maxHeaders))
            {
                KeyValueEntry header = (KeyValueEntry) this.session.encoder.PeekLast();
                c = EvdeFen.Functions.UPPER.Transform<string>(c, 299, 363);
                // When secure decoding is on and both the previous raw line and this one match
                // their patterns, the new text is joined directly to the stored value; otherwise
                // AppendValue joins it.
                if (this.session.isSecure
                    && StringMatcher3.Matches<string, string>(this.lastHeaderLine, ReturnValueCommand.DecodeTableEntry(1079325154, 19, 4, 11L), 'Ͼ', 'Ο')
                    && StringMatcher3.Matches<string, string>(c, DaemonDataSourceFactory.ResolveName('\u0017', 0, 1485155798, typeof(EvdeFen.Sql.TablePartType)), '\u038B', 'ϫ'))
                {
                    header.SetValue(QueryPreparationStatement.ConcatenateValues<string, string>(header.GetValue(), b, 220, 202));
                }
                else
                {
                    header.AppendValue(b);
                }
            }
            else if (execmodel.ExistsExecutor.Evaluate<string>(a, '̷', '̃') != 0 && (this.maxHeaders == -1 || this.session.encoder.CountItems() < this.maxHeaders))
            {
                this.session.encoder.AppendItem(new KeyValueEntry(a, b));
                this.session.messageNumber = this.session.encoder.CountItems() - 1;
            }
            else
            {
                // A header past the limit is dropped, and so are its continuation lines.
                this.session.messageNumber = -1;
            }
            // Runs for every line, stored or dropped, and FireHeader is raised for dropped lines
            // as well.
            this.lastHeaderLine = c;
            if (this.session.events == null)
            {
                return;
            }
            this.session.events.FireHeader(a, b);
        }
    }
}
