/*
 * Sends DNS queries over UDP or TCP and parses each reply into three record lists: answers,
 * authority records and additional records. Resolve picks the transport from connectionMode and
 * calls RunQuery. RunQuery takes a lock, clears earlier results, builds the query packet, marks
 * its id in pendingIds and sends it, then may loop until a reply has been handled. Replies reach
 * OnDataReceived, which drops ids that are not pending, decodes the header and the compressed
 * names through UnpackName, fills the lists and reports to the listener through NotifyResult. In
 * auto mode a reply with the truncation bit set turns useTcp on, and the finally block re-runs the
 * query over TCP.
 */
using System;
using System.Net.Sockets;

//
// This is a rudimentary implementation of a DNS client. DNS requests are
// sent to a DNS server based on the parameters specified. The DNS server
// sends a response back to this DNS client asynchronously. The received DNS
// response is parsed and is available for retrieval.
//
namespace App.Messaging
{
    /// <summary>
    /// Every mutable field is rebuilt by Initialize, which both the constructor and ResetState4
    /// call, so a reset also replaces the channel and its TCP handler, not just the result lists.
    /// </summary>
    sealed internal class DnsResolver : DnsQuery
    {
        // DNS message types
        protected internal const int CodeNone = 0;

        /// <summary>
        /// These codes travel in the CodedException values thrown here: 220 for a bad record index,
        /// 222 for a bad record source, 224 when no server host is set and 225 when a
        /// reverse-lookup address cannot be parsed.
        /// </summary>
        protected internal const int CodeInvalidIndex = 220;
        protected internal const int CodeUnused221 = 221;
        protected internal const int CodeInvalidSource = 222;
        protected internal const int CodeUnused223 = 223;
        protected internal const int CodeNoServer = 224;
        protected internal const int CodeParseFailure = 225;

        private const int GenericErrorCode = 280;  // Generic DNS error
        /// <summary>
        /// Two big-endian bytes are joined as high * 256 + low; for example, bytes 0x12 and 0x34
        /// give 18 * 256 + 52 = 4660.
        /// </summary>
        private const int ByteBase = 256;

        // DNS protocols
        public const int ModeAuto = 0;
        /// <summary>
        /// The public values match the private connectionMode checks: 0 is auto, 1 is UDP, 2 is
        /// TCP.
        /// </summary>
        public const int ModeUdp = 1;

        public const int ModeTcp = 2;

        // DNS connection type
        private const int ConnectionTypeCount = 3;

        // connection modes
        private const int ConnectionModeAuto = 0;
        private const int ConnectionModeUdp = 1;
        private const int ConnectionModeTcp = 2;

        // record source
        private int recordSource = 0;
        /// <summary>
        /// Holds the rcode taken from the low four bits of the reply flags, or 100 when a reply
        /// carries no answer or authority records.
        /// </summary>
        private int responseCode = 0;

        /// <summary>
        /// Set just before NotifyResult and cleared in the finally block of OnDataReceived;
        /// RunQuery keeps looping on Tc while it is true.
        /// </summary>
        private bool handlingResponse = false;
        private bool protocolLogEnabled = false;

        /// <summary>
        /// Only set when the owner implements ResolverListener; otherwise NotifyResult and
        /// RaiseError do nothing.
        /// </summary>
        private ResolverListener listener = null;
        /// <summary>
        /// Normalized name of the last query. A reverse lookup replaces it with its arpa form, and
        /// the TCP retry in OnDataReceived sends it again.
        /// </summary>
        private string queryName = "";
        private ChannelHost channel = null;

        /// <summary>
        /// Attached to channel in Initialize; SendPacket hands queries to it whenever useTcp is
        /// set.
        /// </summary>
        ResponseHandler2 tcpHandler = null;

        /// <summary>
        /// Resolve chooses this from connectionMode, and in auto mode every parsed reply overwrites
        /// it with that reply's truncation bit.
        /// </summary>
        bool useTcp;
        bool tcpFallback;
        /// <summary>
        /// Defaults to 1. The value 100 asks for a reverse lookup, which RunQuery sends as type 12.
        /// </summary>
        private int recordType = 1;
        private bool recursionDesired = true; // true - recursion desired
        private int timeoutSeconds = 1;
        private string statusText = "";

        // dns protocol log buffer (if enabled)
        private TextBuffer2 protocolLog = new TextBuffer2();

        // byte data from connection
        private ByteBuffer4 responseBuffer = new ByteBuffer4();

        // answer vector buffer
        private ObjectList[] records = new ObjectList[3];

        /// <summary>
        /// Starts as UDP; it is read and written through the ConnectionMode setting in
        /// GetContentText.
        /// </summary>
        private int connectionMode = 1;

        // ids of the queries sent and not answered yet
        private bool[] pendingIds = new bool[32768];

        public DnsResolver(object owner, object context) : base(owner, context)
        {
            // The owner is kept as the listener only when it implements ResolverListener.
            if (owner is ResolverListener)
                this.listener = (ResolverListener)owner;

            // init data variables:
            Initialize();
        }


        // initialize all variables
        public override void ResetState4()
        {
            // A reset builds fresh buffers, lists, channel and handler rather than clearing the
            // existing ones.
            Initialize();
        }

        private void Initialize()
        {
            queryName = "";
            recordType = 1;
            recursionDesired = true;
            timeoutSeconds = 1;

            // message data items:
            recordSource = 0;
            this.responseCode = 0;
            this.statusText = "";
            responseBuffer = new ByteBuffer4();

            // storage of all responses
            records = new ObjectList[3];

            // if the answer has been recieved
            handlingResponse = false;
            protocolLogEnabled = false;

            // protocol log
            protocolLog = new TextBuffer2();

            channel = null;

            tcpHandler = null;

            useTcp = false;
            connectionMode = 1;

            // The channel must exist before the handler, because the handler is constructed with
            // it; the handler is then registered on the channel through AttachListener.
            channel = new ChannelHost((object)null, base.a);
            tcpHandler = new ResponseHandler2(this, channel);
            channel.AttachListener(tcpHandler);

            // initializes the records
            for (int index = 0; index < records.Length; index++)
            {
                // The three lists must exist before ClearResults below, which calls Clear on every
                // entry and would fail on a null slot.
                records[index] = new ObjectList();
            }

            SetRecursionDesired(true);
            // reset session
            this.ClearResults();

            // A CodedException from SetConnectAfterBind is swallowed, so construction still
            // completes.
            try
            {
                SetConnectAfterBind(true);
            }
            catch (CodedException)
            {
            }
        }


        /// <summary>
        /// resets the record time-out/answer status variables
        /// </summary>
        private void ClearResults()
        {
            this.responseCode = 0;
            statusText = "";

            // The timeout goes back to 1 whenever a query starts, so a value given through
            // SetTimeoutSeconds holds only until the next RunQuery.
            timeoutSeconds = 1;

            for (int index = 0; index < records.Length; index++)
            {
                records[index].Clear();
            }
            // The log text is truncated only while logging is enabled; otherwise earlier text
            // stays in the buffer.
            if (protocolLogEnabled)  // protocol log
            {
                protocolLog.SetLength(0);
            }
        }

        public void SetHostName(string host)
        {
            // The UDP control is switched off before the host changes. PrepareConnection turns it
            // back on for the next query whenever GetParseFlags is false.
            if (((DatagramSocketControl)this).GetParseFlags())
                this.SetControlActive(false); // disconnect from DNS server
            base.SetHost(host);
        }

        public ObjectList GetPort()
        {
            // Returns the list chosen by recordSource: 0 holds answers, 1 authority records and 2
            // additional records, as filled by OnDataReceived and AddRecord.
            return records[recordSource];
        }

        public string GetRecordText(int index, string field)
        {
            ObjectList list = GetPort();
            // The index is checked against the list currently selected as the source; out of range
            // throws code 220.
            if (index < 0 || index >= list.Size())
            {
                string message = "Invalid record index (out of range).";
                throw new CodedException(CodeInvalidIndex, message);
            }
            // The named field of the record is returned as its raw bytes read as a Latin-1 string.
            return StringUtil2.ToLatin1String(((DnsResourceRecord)list.Get(index)).GetFieldBytesByName(field));
        }

        public void SetRecordType(int type)
        {
            recordType = type;
        }

        public int GetContentKeyAlias()
        {
            return recordType;
        }

        public string GetLastName()
        {
            return queryName;
        }

        public void SetRecursionDesired(bool value)
        {
            recursionDesired = value;
        }

        public bool GetHost()
        {
            return recursionDesired;
        }

        public int GetDecryptedKeyName()
        {
            return this.responseCode;
        }

        public string EnsureRemoteEndPoint()
        {
            return this.statusText;
        }

        public int IsFinished()
        {
            return timeoutSeconds;
        }

        public void SetTimeoutSeconds(int value)
        {
            timeoutSeconds = value;
        }

        public int GetSourceIndex()
        {
            return recordSource;
        }

        public void SetSourceIndex(int source)
        {
            if (source < 0 || source > 3)
            {
                string message = "Invalid record source.";
                throw new CodedException(CodeInvalidSource, message);
            }
            recordSource = source;
        }

        public void IsOaepEnabled()
        {
            // Always closes the base socket. The TCP channel session is reset only when the last
            // transport was TCP and GetSourceAddress reports true.
            CloseSocketOverride();

            if (useTcp)
            {
                if (channel.GetSourceAddress())
                    channel.ResetSession();
            }
        }

        internal override void UpdateConnections(int value)
        {
            // The value is passed to both the base and the TCP channel, so both transports get the
            // same setting.
            base.UpdateConnections(value);
            channel.UpdateConnections(value);
        }

        private void PrepareConnection()
        {
            // Any pending error left on the channel is cleared before each query.
            channel.SetPendingError(null);
            if (useTcp)
            {
                // The channel is configured from this resolver's remote host and port only when
                // GetSourceAddress is false, so a channel that is already set up is reused.
                if (!channel.GetSourceAddress())
                {
                    channel.OnLock(((BaseCodec)this).IsFinished());
                    channel.SetIfModifiedSince(GetRemoteHostName());
                    channel.Ug(GetRemotePort());
                    channel.A(true, true);
                }
            }
            else
                if (!((DatagramSocketControl)this).GetParseFlags())
                this.SetControlActive(true); // conditional connect to DNS server
        }

        private void Disconnect()
        {
            this.SetControlActive(false); // disconnect from DNS server
            // Both the UDP control and the TCP channel are shut, whichever of them carried the
            // query.
            channel.A(false, true);
        }

        /// <summary>
        /// DNS Query - Getting DNS information about a particular domain name
        /// </summary>
        private void RunQuery(string name)
        {
            // The whole query runs under a lock on base.a, the same object OnDataReceived pulses
            // in its finally block.
            lock (base.a)
            {
                // Loops on Tc while an earlier reply is still being handled, so ClearResults below
                // does not wipe lists that are still in use.
                while (handlingResponse)
                {
                    Tc();
                }

                // first reset session:
                ClearResults();

                queryName = StringUtil2.Normalize(name);

                // A name that is empty after normalizing acts as a cancel: connections are closed
                // and nothing is sent.
                if (queryName.Length == 0)
                {
                    // cancelled call...
                    Disconnect();
                    return;
                }

                // A DNS server host is required; without one, code 224 is thrown before any
                // connection is prepared.
                if (base.GetHost().Length == 0)
                {
                    string message = "Could not determine DNS Server address. Please supply in DNSServer property.";
                    throw new CodedException(CodeNoServer, message);
                }

                PrepareConnection();

                int queryType = recordType; // query type

                // Type 100 never goes on the wire. The address is rewritten by ToReverseLookupName
                // and queried as type 12, which GetTypeName names PTR.
                if (queryType == 100)
                {
                    // do reverse lookup
                    queryName = ToReverseLookupName(queryName);
                    queryType = 12;
                }

                ByteBuffer4 packet = new ByteBuffer4();

                // Twelve header bytes: the id, high byte then low; a flags byte whose low bit
                // carries recursion desired; a zero flags byte; a question count of 1; then zero
                // answer, authority and additional counts.
                packet.AppendByte((byte)((RequestId & 0xFF00) >> 8));
                packet.AppendByte((byte)((RequestId & 0xFF)));
                packet.AppendByte((byte)(recursionDesired ? 1 : 0));
                packet.AppendByte((byte)0);
                packet.AppendByte((byte)0);
                packet.AppendByte((byte)1);
                packet.AppendByte((byte)0);
                packet.AppendByte((byte)0);
                packet.AppendByte((byte)0);
                packet.AppendByte((byte)0);
                packet.AppendByte((byte)0);
                packet.AppendByte((byte)0);

                int position = 0;
                int start;
                byte[] nameBytes = StringUtil2.GetLatin1Bytes(queryName);
                // Each dot-separated part is written as a length byte followed by its bytes, and a
                // zero byte ends the name. For example, "a.bc" becomes 1,'a',2,'b','c',0, and "a."
                // ends after 1,'a' with no empty label before the zero.
                while (position < nameBytes.Length)
                {
                    start = position;
                    while (position < nameBytes.Length && nameBytes[position] != '.')
                        position++;
                    packet.AppendByte((byte)(position - start));
                    packet.AppendRange(nameBytes, start, position);
                    if (position < nameBytes.Length)
                        position++;
                }
                packet.AppendByte((byte)0);

                // The type is sent as a zero byte followed by the low byte of queryType, and the
                // class as 0,1.
                packet.AppendByte((byte)(0));
                packet.AppendByte((byte)queryType);

                packet.AppendByte((byte)(0));
                packet.AppendByte((byte)(1));

                // The id is marked pending before it advances, so OnDataReceived accepts only
                // replies to ids sent from here. The mask keeps ids in 0..32767, the size of
                // pendingIds; for example, 32767 + 1 wraps to 0.
                pendingIds[RequestId] = true;
                RequestId += 1; // changing the id-number each time, you can connect multible queries simultaniously
                RequestId &= 32767;

                Td();

                channel.Td();

                // connect to DNS server
                SendPacket(packet.ToArray());

                // When IsFinished on the base codec is positive, loops on Tc until OnDataReceived
                // has set statusText and finished handling the reply, so the call returns with
                // results in place.
                if (((BaseCodec)this).IsFinished() > 0)
                {
                    while ((this.statusText.Length == 0) || handlingResponse)
                    {
                        Tc();
                    }
                }

            } // end lock
        }

        public void AddRecord(string name, int type, int ttl, int length, string section, string text, string extra, DeviceList fields)
        {
            // Any section other than "answer" or "authority" goes to list 2, the additional
            // records.
            int index = 2;

            if (StringUtil2.EqualsIgnoreCase("additional", section))
                index = 2;
            else
                if (StringUtil2.EqualsIgnoreCase("authority", section))
                index = 1;
            else
                if (StringUtil2.EqualsIgnoreCase("answer", section))
                index = 0;

            records[index].Add(new DnsResourceRecord(fields, length, name, ttl, type));
        }

        /// <summary>
        /// write out packet, over TCP when required, else over UDP
        /// </summary>
        private void SendPacket(byte[] packet)
        {
            // The TCP handler receives the raw query bytes, while UDP sends them through
            // SendPayload from the base class.
            if (useTcp)
                tcpHandler.SendQuery(packet);
            else
                SendPayload(packet); // connect to DNS server
        }


        public void Resolve(string name)
        {
            // Mode 2 forces TCP. Modes 0 and 1 start over UDP, and mode 0 may switch to TCP after
            // a truncated reply.
            useTcp = false;

            // use a 2-packet header for the TCP query
            if (connectionMode == 2)
                useTcp = true;

            RunQuery(name);
        }

        // Convert IP address to DNS arpa reverse lookup format
        private string ToReverseLookupName(string address)
        {
            // For IPv4 the four dot-separated parts are taken in order and each is prepended, so
            // the address ends up reversed.
            PathSplitter tokenizer = new PathSplitter(address, ".");
            string result = "";

            try
            {
                // four blocks of IP segments
                for (int index = 0; index < 4; index++)
                {
                    result = StringUtil2.Normalize(tokenizer.NextToken()) + ("." + result);
                }
                // ready to append this set of searches to string list
                result += "in-addr.arpa";
            }
            catch (Exception)
            {
                // Any exception while taking the four parts empties the result, so the IPv6 branch
                // below is tried.
                result = "";
            }
            // if IPv4 parsing failed, then try IPv6:
            if (result.Length == 0)
            {
                // IPv6 is built nibble by nibble from the colon-separated groups, last group
                // first, and ends with "ip6.arpa".
                string[] parts = StringUtil2.Split(address, ":", true, true);
                try
                {
                    // The count of non-empty groups tells how many zero groups an inner empty part
                    // has to stand in for.
                    int nonEmpty = 0;
                    for (int index = 0; index < parts.Length; index++)
                    {
                        if (parts[index].Length > 0)
                            nonEmpty++;
                    }
                    for (int index = 0; index < parts.Length; index++)
                    {
                        string part = (parts[index]);
                        if (part.Length == 0)
                        {
                            // An empty part that is neither first nor last is treated as "::" and
                            // expands to 8 - nonEmpty blocks of four zero nibbles. With 3
                            // non-empty groups that is 5 blocks, giving 32 nibbles in all.
                            if (index != 0 && index < parts.Length - 1)
                            {
                                for (int fill = 0; fill < 8 - nonEmpty; fill++)
                                {
                                    result = "0.0.0.0." + result;
                                }
                            }
                        }
                        else
                        {
                            // Each group is first padded to four nibbles, then its characters are
                            // prepended one by one. For example, group "ab" gives "0.0." and then
                            // "b.a.0.0.", which is 00ab in reverse.
                            for (int pad = (4 - part.Length); pad > 0; pad--)
                            {
                                result = "0." + result;
                            }
                            for (int digit = 0; digit < part.Length; digit++)
                            {
                                result = part[digit] + "." + result;
                            }
                        }
                    }
                    result += "ip6.arpa";
                }
                catch (Exception)
                {
                    result = "";
                }
            }
            // Both parses failing throws code 225, with the input address in the message.
            if (result.Length == 0)
            {
                throw new CodedException(CodeParseFailure, "Could not parse address <" + address + ">.");
            }
            return result;
        }

        /// <summary>
        /// Parses the response packet from the DNS server
        /// </summary>
        public override void OnDataReceived(byte[] data, string remoteHost, int remotePort)
        {
            // The id in the first two bytes must be one that RunQuery marked pending. Otherwise
            // the method returns at once, before the try block, so the finally block does not run.
            if (data.Length >= 2)
            {
                int answeredId = ((data[0] & 0xFF) * ByteBase) + (data[1] & 0xFF);
                if (answeredId >= pendingIds.Length || !pendingIds[answeredId])
                    return; // answers no query that was sent
                // Clearing the mark means a duplicate reply with the same id is ignored.
                pendingIds[answeredId] = false;
            }

            try
            {
                // The status is set first, so RunQuery's wait sees a non-empty status even if
                // later parsing throws.
                this.statusText = "OK"; // clear error

                int index, section;

                ByteBuffer4 questionName = new ByteBuffer4();
                int offset = 0; // index

                // Replies shorter than the 12-byte header end here, but the finally block below
                // still runs.
                if (data.Length < 12)
                {
                    return; // incomplete answer
                }

                Log("Got answer:").Log("\r\n");

                // Parse the header of the dns response
                Log("\tHEADER:").Log("\r\n");

                // id bytes
                int id = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                // flag:
                int flags = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                // authoritative:
                int authoritative = (flags & 1024) >> 10;

                // get the responseCode
                this.responseCode = flags & 15; // respCode

                // In auto mode, bit 512 of the flags (the truncation bit, which GetFlagsText also
                // tests) decides the transport; when it is set, the finally block re-runs the
                // query over TCP.
                if (connectionMode == 0)
                {
                    if ((flags & 512) != 0)
                        useTcp = true;
                    else
                        useTcp = false;
                }

                Log("\t\topcode = ").Log(GetOpcodeName((flags & 30720) >> 16));
                Log(", id = ").Log("" + id);
                Log(", rcode = ").Log(GetResponseCodeName(this.responseCode)).Log("\r\n");

                Log("\t\theader flags: ").Log(GetFlagsText(flags)).Log("\r\n");

                // number of quesions:
                int questionCount = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                // number of answer or zero
                int answerCount = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                // number of name servers or zero
                int authorityCount = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                // number of ip name records
                int additionalCount = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                Log("\t\tquestions = ").Log("" + questionCount);
                Log(", answers = ").Log("" + answerCount);
                Log(", authority records = ").Log("" + authorityCount);
                Log(", additional = ").Log("" + additionalCount).Log("\r\n").Log("\r\n");

                // Names are read through responseBuffer by UnpackName, while fixed-size fields are
                // read straight from data; both use the same offset.
                responseBuffer.AssignPrefix(data, data.Length);

                // Gets the questions, if there has been any
                // There are only expected in the query response
                for (index = 0; index < questionCount; index++)
                {
                    /*
                     To be consitent with the names that are written in the first question,
                    we also must unpack the answers by following the pointer
                    */

                    offset = UnpackName(responseBuffer, offset, questionName);

                    // type:
                    int type = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                    // class:
                    int queryClass = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                    // The QUESTIONS heading is logged once, before the first question only.
                    if (index == 0)
                    {
                        Log("\tQUESTIONS:").Log("\r\n");
                    }

                    Log("\t\t").Log(questionName.ToRawString()).Log(", type = ").Log(GetTypeName(type));
                    Log(", class = ").Log(GetClassName(queryClass)).Log("\r\n");
                }

                // A non-zero rcode replaces "OK" with its text from GetResponseCodeName.
                if (this.responseCode != 0)
                    this.statusText = GetResponseCodeName(this.responseCode);

                // No answer or authority records gives responseCode 100, even when the server's
                // rcode was 0.
                if ((answerCount + authorityCount) == 0)
                {
                    this.responseCode = 100;
                    this.statusText = "No records were found.";
                }

                //Get the answers, name servers and additional records the
                //response returned
                for (index = section = 0; index < (answerCount + authorityCount + additionalCount); index++)
                {
                    // At most 256 records are read from one reply; any beyond that are left
                    // unparsed.
                    if (index >= ByteBase)
                        break;

                    ByteBuffer4 name = new ByteBuffer4();

                    // The returned offset points just past the name, or just past the first
                    // pointer when the name is compressed.
                    offset = UnpackName(responseBuffer, offset, name);

                    // type:
                    int type = ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF);

                    // class:
                    int classHigh = data[offset++] & 0xFF;
                    // class:
                    int classLow = data[offset++] & 0xFF;

                    // ttl:

                    int ttl = (((data[offset++] & 0xFF) * ByteBase * ByteBase * ByteBase) + ((data[offset++] & 0xFF) * ByteBase * ByteBase) + ((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF));

                    // Length of the record data that follows. The record is built from that slice
                    // of data, and the offset then skips it.
                    int dataLength = (((data[offset++] & 0xFF) * ByteBase) + (data[offset++] & 0xFF));

                    // The running index picks the list. For example, with 2 answers, 1 authority
                    // and 1 additional record, indexes 0 and 1 go to list 0, index 2 to list 1 and
                    // index 3 to list 2.
                    if (index < answerCount)
                        section = 0;
                    else
                        if (index < (answerCount + authorityCount))
                        section = 1;
                    else
                        if (index < (answerCount + authorityCount + additionalCount))
                        section = 2;

                    records[section].Add(new DnsResourceRecord(data, offset, dataLength, name.ToRawString(), ttl, type));

                    offset += dataLength;
                }

                // show all answers:
                for (index = 0; index < 3 && protocolLogEnabled; index++)
                {
                    // Records are written to the log only when logging is on, each list under its
                    // own heading and only when that list is not empty.
                    if (records[index].F() > 0)
                    {
                        if (index == 0)
                            Log("\tANSWERS:").Log("\r\n");
                        else
                            if (index == 1)
                            Log("\tAUTHORITY RECORDS:").Log("\r\n");
                        else
                            if (index == 2)
                            Log("\tADDITIONAL RECORDS:").Log("\r\n");

                        for (section = 0; section < records[index].F(); section++)
                            LogRecord((DnsResourceRecord)records[index].s(section));
                    }
                }

                // The flag is raised before the listener is called and is lowered again in the
                // finally block, and RunQuery loops on Tc while it is set.
                handlingResponse = true; // signal complete
                NotifyResult(id, questionName.ToRawString(), responseCode, statusText, authoritative != 0);

            }
            finally
            {
                // Connections are closed after a reply only when s on the base codec is positive
                // and a status has been set; a CodedException from closing is ignored.
                if (((BaseCodec)this).s > 0 && statusText.Length > 0)
                {
                    try
                    {
                        Disconnect();
                    }
                    catch (CodedException) { }
                }

                handlingResponse = false;
                // re-run query outside of network event listening code

                // retry over TCP when the answer was truncated:
                if (connectionMode == 0 && useTcp)
                {
                    // The same query is sent again, now over TCP. A reply without the truncation
                    // bit clears useTcp, so no further retry follows. Errors are stored with
                    // SetPendingError rather than thrown from the receive path.
                    try
                    {
                        RunQuery(queryName);
                    }
                    catch (CodedException ex)
                    {
                        SetPendingError(ex);
                    }
                }
                // Pulses base.a, the object RunQuery locks, and does so on every exit from the try
                // block.
                Platform.PulseAll(base.a);
            }
        }

        // Unpack a domain name that may be comprised of more than one piece plus
        // one or more pointers to additional pieces of a domain name. It can be
        // used to unpack both queries and responses, and is controlled by the
        // starting offset of the domain name to be unpacked.
        private int UnpackName(ByteBuffer4 buffer, int offset, ByteBuffer4 name)
        {
            // The output buffer is emptied, so each call yields only the name found at offset.
            name.Reset();

            return (UnpackNamePart(buffer, offset, name));
        }

        private int UnpackNamePart(ByteBuffer4 buffer, int offset, ByteBuffer4 name)
        {
            // The scan length is the smaller of the buffer's length and the size of its array, so
            // no index goes past the bytes actually present.
            int length = buffer.GetLength();
            byte[] bytes = buffer.ToArray();
            if (bytes.Length < length)
                length = bytes.Length;

            int end = -1;       // position after the name where it was first found
            int limit = offset; // pointers must refer to data before this position

            while (true)
            {
                if (offset >= length)
                    return (end >= 0 ? end : length);

                if (bytes[offset] == 0)
                {
                    return (end >= 0 ? end : (offset + 1));
                }

                // Any byte with either of its top two bits set is handled as a pointer. The first
                // pointer fixes the offset that is returned, two bytes past it.
                if ((bytes[offset] & 0xC0) != 0)
                {  // pointer
                    if (end < 0)
                        end = offset + 2;
                    if (offset + 1 >= length)
                        return end;

                    // The target is the low six bits times 256 plus the next byte. For example,
                    // 0xC0 0x0C points to offset 12.
                    int target = ByteBase * (bytes[offset] & 0x3F) + (bytes[offset + 1] & 0xFF);
                    // A pointer must lead strictly before the previous jump or start, so every
                    // jump moves backward and the loop always ends.
                    if (target >= limit)
                        return end;

                    offset = limit = target;
                }
                else
                {
                    // A label is its length byte followed by that many bytes. A label running past
                    // the buffer ends the name early.
                    int labelEnd = offset + 1 + (bytes[offset] & 0xFF);
                    if (labelEnd > length)
                        return (end >= 0 ? end : length);

                    // Dots are added only between labels, so "a.bc" is built as "a", then ".",
                    // then "bc".
                    if (name.GetLength() > 0)
                        name.AppendByte((byte)'.');

                    name.AppendRange(bytes, offset + 1, labelEnd);

                    offset = labelEnd;
                }
            }
        }

        public void NotifyResult(int id, string name, int code, string description, bool authoritative)
        {
            // The listener receives the reply id, the question name, the code, the status text and
            // the authoritative-answer bit.
            if (listener != null)
                listener.q(id, name, code, description, authoritative);
        }

        public override void RaiseError(int code, string description)
        {
            // Errors go to the listener through IG; without a listener they are dropped.
            if (listener != null)
                listener.IG(code, description);
        }

        protected internal override string GetContentText(ConfigRequest request)
        {
            //
            // Debug section requests:
            //
            if (request.IsNamed("DNSProtocolLog"))
            {
                // DNSProtocolLog: reading returns the collected log text, and writing turns
                // logging on or off.
                if (request.IsRead())
                    return protocolLog.ToString();
                protocolLogEnabled = request.GetBool();

            }
            else if (request.IsNamed("ConnectionMode"))
            {
                // ConnectionMode: reading returns the mode as text, and writing sets 0 (auto), 1
                // (UDP) or 2 (TCP) for the next Resolve.
                if (request.IsRead())
                    return "" + connectionMode;
                else
                    connectionMode = request.GetInt();
            }
            else
                return base.GetContentText(request);
            // Writes to either handled setting return an empty string.
            return "";
        }


        private DnsResolver Log(string text)
        {
            // Returns this so calls can be chained; text is only kept while logging is enabled.
            if (protocolLogEnabled)
                protocolLog.Append(text);
            return this;
        }

        private DnsResolver LogRecord(DnsResourceRecord record)
        {
            Log("\t->\t").Log(record.GetName()).Log("\r\n");
            Log("\t\ttype\t= ").Log(record.GetTypeName() ?? "").Log("\r\n");
            Log("\t\tttl\t= ").Log("" + record.GetTtl()).Log("\r\n");

            // SetFieldIndex moves the record's field cursor, so it must come before the name and
            // text of that field are read.
            for (int index = 0; index < record.GetFieldCount(); index++)
            {
                record.SetFieldIndex(index);
                Log("\t\t").Log(record.GetFieldName()).Log("\t= ");
                Log(record.GetFieldText()).Log("\r\n");
            }
            return this;
        }

        private static string GetOpcodeName(int opcode)
        {

            switch (opcode)
            {
                case 0:
                    return "QUERY";

                case 1:
                    return "IQUERY";

                case 2:
                    return "STATUS";

            }
            return ("UNKNOWN");
        }

        private static string GetResponseCodeName(int code)
        {

            // Codes 0 through 5 have names; any other code, including the 100 set for an empty
            // reply, gives "Unknown Error".
            switch (code)
            {
                case 0:
                    return "No error";

                case 1:
                    return "Format error";

                case 2:
                    return "Server failure";

                case 3:
                    return "Name error";


                case 4:
                    return "Not implemented";

                case 5:
                    return "Refused";

            }
            return ("Unknown Error");
        }

        static private string GetFlagsText(int flags)
        {
            string text = "";
            // Each bit that is set adds its label, and the text ends with a period. For example,
            // flags 0x8180 give "query, recursion desired, recursion available.".
            if ((flags & 32768) > 0)
                text = "query";
            else
                text = "response";
            if ((flags & 1024) > 0)
                text += ", authoritative answer";
            if ((flags & 512) > 0)
                text += ", truncated cation";
            if ((flags & ByteBase) > 0)
                text += ", recursion desired";
            if ((flags & 128) > 0)
                text += ", recursion available";
            return (text + ".");
        }


        // return the record query Type (e.g., PTR )
        static private string GetTypeName(int type)
        {

            switch (type)
            {
                // Unlisted numbers give "UNKNOWN". The value 100 is not listed because RunQuery
                // turns it into 12 before sending.
                case 1:
                    return ("A");

                // a host address
                case 2:
                    return ("NS");

                // an authoritative nameserver
                case 3:
                    return ("MD");

                // a mail destination (Obsolete - use MX
                case 4:
                    return ("MF");

                // a mail forwarder (Obsolete - use MX)
                case 5:
                    return ("CNAME");

                // the canonical name for an alias
                case 6:
                    return ("SOA");

                // marks the start of a zone of authority
                case 7:
                    return ("MB");

                // a mailbox domain name (EXPERIMENTAL)
                case 8:
                    return ("MG");

                // a mail group member (EXPERIMENTAL)
                case 9:
                    return ("MR");

                // a mail rename domain name (EXPERIMENTAL)
                case 10:
                    return ("NULL");

                // a null RR (EXPERIMENTAL)
                case 11:
                    return ("WKS");

                // a well known service description
                case 12:
                    return ("PTR");

                // a domain name pointer
                case 13:
                    return ("HINFO");

                // host information
                case 14:
                    return ("MINFO");

                // mailbox or mail list information
                case 15:
                    return ("MX");

                // mail exchange
                case 16:
                    return ("TXT");

                case 17:
                    return ("RP");

                case 18:
                    return ("AFSDB");

                case 19:
                    return ("X25");

                case 20:
                    return ("ISDN");

                case 21:
                    return ("RT");

                case 28:
                    return ("AAAA");

                // iPv6
                case 33:
                    return ("SRV");

                case 35:
                    return ("NAPTR");

                case 37:
                    return ("CERT");

                case 38:
                    return ("A6");

                case 39:
                    return ("DNAME");

                case 252:
                    return ("AXFR");

                // A request for transfer of an entire zone
                case 253:
                    return ("MAILB");

                // A request for mailbox-related records (MD, MF, MG or MR)
                case 254:
                    return ("MAILA");

                // A request for mail agent RRs (Obsolete - see MX)
                case 255:
                    return ("*");
            }

            return ("UNKNOWN");
        }


        // return the record query Class (e.g., IN )
        static private string GetClassName(int queryClass)
        {

            switch (queryClass)
            {
                // RunQuery always asks for class 1, which is shown here as "IN".
                case 1:
                    return ("IN");

                case 2:
                    return ("CS");

                case 3:
                    return ("CH");

                case 4:
                    return ("HS");

                case 255:
                    return ("*");
            }

            return ("UNKNOWN");
        }
    } // class DNS
}
