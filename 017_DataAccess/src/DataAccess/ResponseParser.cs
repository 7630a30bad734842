/*
 * Resolves mail-exchange (MX) records over UDP using the DNS wire format. Construction and
 * ResetState point the remote port at 53 and pick a DNS server, first from a lookup, then a
 * helper, then up to two registry paths. ParseNumber encodes a query for the domain, sends it and
 * blocks under the Payload lock until a reply clears the pending id or the deadline passes.
 * DecodeEntries expands possibly compressed names from a reply. Offset is the next query id and is
 * shared, under the Payload lock, with StopThreads and SetPosition.
 */
using System;
using System.Threading;

namespace DataAccess
{
    internal partial class ResponseParser : UdpPortEventAdapter
    {
        private string currentValue;

        /// <summary>
        /// Next DNS query id; ParseNumber and SetPosition keep it within 1 to 32767.
        /// </summary>
        protected internal int Offset;

        private FeedSession.StringHolder output;

        internal int retryCount;

        internal string hostName;

        internal bool isComplete;

        internal TextBuffer outputBuffer;

        internal ProtocolSession2 pooledBuffer;

        internal int maxLength;

        /// <summary>
        /// The defaults set here are overwritten at once by Initialize, which uses different
        /// decoded strings.
        /// </summary>
        public ResponseParser(object owner, object context) : base(owner, context)
        {
            this.output = new FeedSession.StringHolder();
            this.currentValue = DecodeStringAlternate(4, 333513046, '\u008D');
            base.Host2 = DecodeStringAlternate(6, 333513044, '\u008C');
            this.Offset = 1;
            this.LocalPort = 0;
            this.output.Text = DecodeStringAlternate(4, 333513046, 'ï');
            base.EventSink = null;
            if (owner is nsoftware.core.IMxEvents)
            {
                base.EventSink = (nsoftware.core.IMxEvents)owner;
            }
            // Runs the same setup as ResetState, so a new parser already has port 53 and a server
            // chosen.
            this.Initialize();
        }

        public override void ResetState()
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.currentValue = DecodeStringAlternate(3, 333513041, 'Õ');
            base.Host2 = DecodeStringAlternate(8, 333513050, 'å');
            this.Offset = 1;
            this.LocalPort = 0;
            this.output.Text = DecodeStringAlternate(0, 333513042, '\u0004');
            try
            {
                // Port 53 is the standard DNS port.
                this.AdvanceBy(53);
                bool found;
                if ((object)MelmeTro.Formatters.toutc.GetTypeByName<string>(MelmeTro.core.ConnectionOption.DecodeString(15, 1116041348, 5), 'ʿ', 759) != null)
                {
                    found = true;
                }
                else
                {
                    found = this.HasNonNullValue();
                }
                // The registry is read only when neither the lookup nor HasNonNullValue produced a
                // server; the second path is tried only if the first yields nothing.
                if (!found)
                {
                    if (!this.CheckRegistryPath(MelmeTro.core.ConnectionOption.DecodeString(14, 1116045865, 4)))
                    {
                        string text = DaemonDataSourceFactory.ResolveName('h', 3, 1485165863, typeof(MelmeTro.core.EncUtilities));
                        this.CheckRegistryPath(text);
                    }
                }
            }
            catch (AppException)
            {
            }
        }

        /// <summary>
        /// Returns true and binds a server only when a non-empty value is found under HKLM at the
        /// given path; if the first value name reads empty, a second name is tried before the key
        /// is closed.
        /// </summary>
        private bool CheckRegistryPath(string path)
        {
            if (DataChannelBase.IsFlagSet())
                return false;
            System.IDisposable key;

            key = XteaCore.OpenSubKey<string, Microsoft.Win32.RegistryKey>(Microsoft.Win32.Registry.LocalMachine, path, 470, 452);
            string value = (string)TDS.Core.ColumnData.GetRegistryValue<string, Microsoft.Win32.RegistryKey, object>((object)(key as Microsoft.Win32.RegistryKey), MelmeTro.Formatters.toitalic.Ⴃ(991500064, 'º', 8), DecodeStringAlternate(2, 333513040, 'o'), 'Ą', 373);
            if (execmodel.ExistsExecutor.ParseOrLength<string>(value, 'Ȟ', 'Ȫ') == 0)
                value = (string)TDS.Core.ColumnData.GetRegistryValue<string, Microsoft.Win32.RegistryKey, object>((Microsoft.Win32.RegistryKey)key, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Á', 278951503), DecodeStringAlternate(1, 333513043, '\u008F'), 'ț', 618);
            ResponseFactory.CloseKey<Microsoft.Win32.RegistryKey>((object)(key as Microsoft.Win32.RegistryKey), '̓', '̌');
            if (execmodel.ExistsExecutor.ParseOrLength<string>(value, 'ū', 'ş') <= 0)
                return false;
            string[] parts;
            parts = value.Split(new char[2]
            {
                ' ',
                ','
            });
            this.WriteString(parts[0]);
            return true;
        }

        private bool HasNonNullValue()
        {
            string server = CredentialHelper.ConvertToString();
            if (server != null)
            {
                this.WriteString(server);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null or empty domain cancels instead of querying: it resets the state, clears the
        /// status bit and returns. Otherwise it throws if a query is already pending and, when
        /// Counter is positive, stores the current Offset in LocalPort as the id to wait for.
        /// </summary>
        public void ParseNumber(string domain)
        {
            lock (Payload)
            {
                if (domain == null || execmodel.ExistsExecutor.ParseOrLength<string>(domain, 'Ñ', 'å') == 0)
                {
                    this.currentValue = DecodeStringAlternate(0, 333513042, '!');
                    this.output.Text = DecodeStringAlternate(5, 333513047, 'V');
                    this.LocalPort = 0;
                    try
                    {
                        base.SetStatusBit(false);
                    }
                    catch (AppException)
                    {
                    }
                    return;
                }
                if (this.LocalPort != 0)
                    throw new AppException(530, DaemonDataSourceFactory.ResolveName('ñ', 5, 1485165951, typeof(RsaKeyContainer)));
                if (Counter > 0)
                {
                    this.LocalPort = this.Offset;
                }
            }

            this.currentValue = DecodeStringAlternate(7, 333513045, 'Ì');
            this.output.Text = DecodeStringAlternate(1, 333513043, '½');
            base.Host2 = domain;
            byte[] nameBytes = (byte[])StringDecoder.GetBytes(domain);
            // Only the part after the last '@' is encoded, so an address can be passed directly.
            // If the search yields -1, start is 0 and the whole string is used.
            int start = MelmeTro.Formatters.lessthan.FindLastCharIndex<string>(domain, '@', 670, 669) + 1;
            byte[] packet = new byte[13 + execmodel.ExistsExecutor.ParseOrLength<string>(domain, 'Ͻ', 'ω') - start + 5];
            int position = 0;
            // Header: the big-endian id, flags 0x0100 (recursion desired), one question and zero
            // answer, authority and additional records.
            packet[position++] = (byte)(this.Offset >> 8);
            packet[position++] = (byte)(this.Offset & 255);
            packet[position++] = 1;
            packet[position++] = 0;
            packet[position++] = 0;
            packet[position++] = 1;
            packet[position++] = 0;
            packet[position++] = 0;
            packet[position++] = 0;
            packet[position++] = 0;
            packet[position++] = 0;
            packet[position++] = 0;
            int dot;
            // Each dot-separated label is written as a length byte followed by its bytes. For
            // "b.cd" this gives 1,'b',2,'c','d'.
            do
            {
                dot = UploadSession.FindIndex<string>(domain, '.', start, '̹', 809);
                int length;
                if (dot != -1)
                {
                    length = dot - start;
                }
                else
                {
                    length = execmodel.ExistsExecutor.ParseOrLength<string>(domain, 'ˍ', '˹') - start;
                }
                packet[position++] = (byte)length;
                TimeHelper.CopyBlock(nameBytes, start, packet, position, length);
                position += length;
                start = dot + 1;
            }
            while (dot != -1);
            // Root terminator, then QTYPE 15 (MX) and QCLASS 1 (IN).
            packet[position++] = 0;
            packet[position++] = 0;
            packet[position++] = 15;
            packet[position++] = 0;
            packet[position++] = 1;
            // The id wraps within 15 bits and skips 0: 32767 becomes 32768 & 32767 = 0, then 1.
            this.Offset++;
            this.Offset &= 32767;
            if (this.Offset == 0)
            {
                this.Offset++;
            }

            try
            {
                long started = TimeHelper.GetUnixTimeMilliseconds();
                if (!((SocketChannel2)this).GetStatusMessage())
                {
                    base.SetStatusBit(true);
                }
                this.SendChecked(packet);
                lock (Payload)
                {
                    // The wait ends when something else clears LocalPort, or when the status check
                    // turns false. The deadline is Counter × PollInterval after sending, e.g. 5 ×
                    // 1000 = 5000 ms, and exceeding it throws AppException 201.
                    while (((SocketChannel2)this).GetStatusMessage() && this.LocalPort != 0)
                    {
                        int remaining = (int)(started + Counter * PollInterval - TimeHelper.GetUnixTimeMilliseconds());
                        if (remaining <= 0)
                            throw new AppException(201, TDS.Core.TDS_Token.DecodeCachedString(typeof(RecordEntry), 8, 1094166354));
                        this.WaitForDelay(remaining);
                    }
                }
            }
            finally
            {
                // Always clears the pending id, even after a timeout or send failure, so the next
                // ParseNumber does not throw 530.
                lock (Payload)
                {
                    this.LocalPort = 0;
                }
            }
        }

        internal override void FlushPending()
        {
            this.ParseNumber(null);
        }

        public int GetStatusMessage()
        {
            int result = this.GetRemotePort();
            return result;
        }

        public void AdvanceBy(int port)
        {
            this.SetRemotePort(port);
        }

        public string GetKeepAlive()
        {
            object obj = this.GetHostName();
            return obj as string;
        }

        public void WriteString(string server)
        {
            this.Bind(server);
        }

        /// <summary>
        /// True when no query is waiting for a reply.
        /// </summary>
        public bool PumpWorker()
        {
            return LocalPort == 0;
        }

        public string GetWorkerThread()
        {
            return currentValue;
        }

        /// <summary>
        /// Reads the next query id under the same lock ParseNumber uses.
        /// </summary>
        public int StopThreads()
        {
            int result = 0;
            object syncRoot = Payload;
            Monitor.Enter(syncRoot);
            try
            {
                result = Offset;
                return result;
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        public void SetPosition(int value)
        {
            object syncRoot = Payload;
            Monitor.Enter(syncRoot);
            try
            {
                // Accepts only 1 to 32767, the range the id wrap in ParseNumber keeps; other
                // values throw AppException 202.
                if (value >= 1 && value <= 32767)
                {
                    this.Offset = value;
                    return;
                }
                throw new AppException(202, nsoftware.IPWorks.ECertMgr.Ⴍ(value, 3, 675248057));
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        public string GetActive()
        {
            string result = output.Text;
            return result;
        }

        /// <summary>
        /// Appends the name at position to name, joining labels with '.', and returns where reading
        /// should continue. After a compression pointer that is two bytes past the first pointer;
        /// otherwise it is one past the zero terminator. If the data is truncated, it returns
        /// data.Length.
        /// </summary>
        private int DecodeEntries(byte[] data, int position, TextBuffer name)
        {
            if (position >= data.Length)
                return data.Length;
            int next = 0;
            int jumps = 0;
            while (position < data.Length && data[position] != 0)
            {
                // Either top bit set marks a pointer. Its low 14 bits give the new offset: bytes
                // 0xC0 0x0C at 20 set next to 22 and jump to 12.
                if ((data[position] & 192) > 0)
                {
                    // Counting jumps against the data length ends pointer loops that would
                    // otherwise never terminate.
                    if (position + 1 >= data.Length || ++jumps > data.Length)
                        return data.Length;
                    if (next == 0)
                    {
                        next = position + 2;
                    }
                    position = StringDecoder.ReadInt32Checked(data, position, 2) & 16383;
                }
                else
                {
                    int length = data[position];
                    if (position + 1 + length > data.Length)
                        return data.Length;
                    if (name.GetLength() > 0)
                    {
                        name.Append('.');
                    }
                    name.Append(StringDecoder.DecodePlatform(data, position + 1, length));
                    position += length + 1;
                }
            }
            if (next > 0)
                return next;
            if (position >= data.Length)
                return data.Length;
            return position + 1;
        }

        /// <summary>
        /// Casting callback to WaitCallback throws InvalidCastException if it is another type; the
        /// result is ThreadPool's queued flag.
        /// </summary>
        internal static bool QueueWorkItem<T0, T1>(T1 callback, T0 state, int key1, int key2) where T0 : class where T1 : class
        {
            return System.Threading.ThreadPool.QueueUserWorkItem((System.Threading.WaitCallback)(object)callback, state);
        }
    }
}
