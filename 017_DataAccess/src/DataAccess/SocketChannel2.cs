using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DataAccess
{
    internal class SocketChannel2 : ConnectionHandler2
    {
        private byte[] receiveBuffer;
        private string localHost;
        private int localPort;
        private bool active;
        private int sendBufferSize;
        private bool enabled;
        private bool connected;
        protected bool isIPv6;
        protected int ipVersion;
        protected int reuseAddress;
        private bool dontFragment;
        protected int typeOfService;
        protected short errorCode;
        protected int bytesPending;
        protected IntPtr handle;
        protected int pendingRequests;
        private AsyncCallback connectResolvedCallback;
        private AsyncCallback hostLookupCallback;
        private int lookupId;
        protected Socket socket;
        protected IPAddress localAddress;
        protected EndPoint localEndPoint;
        protected IPAddress remoteAddress;
        protected EndPoint remoteEndPoint;
        protected EndPoint anyEndPoint;
        private IPAddress packetAddress;
        private bool receivePacketInfo;
        private ShellEventRelay.ConnectionContext context;

        static SocketChannel2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal SocketChannel2(object owner) : base(owner)
        {
            context.RetryCount = 4096;
            receiveBuffer = new byte[4096];
            context.Label = ResponseParser.DecodeStringAlternate(2, 333513040, '\u001B');
            context.TimeoutMs = 0;
            localHost = ResponseParser.DecodeStringAlternate(0, 333513042, '\u001B');
            localPort = 0;
            active = false;
            context.Port = TextFormatSettings.GetOsMajorVersion() < 6 ? 65536 : 0;
            sendBufferSize = TextFormatSettings.GetOsMajorVersion() < 6 ? 65536 : 0;
            enabled = true;
            connected = false;
            context.IsClosed = false;
            isIPv6 = false;
            ipVersion = 0;
            context.IsBusy = false;
            reuseAddress = 0;
            context.IsSecure = false;
            dontFragment = false;
            typeOfService = 0;
            errorCode = 0;
            bytesPending = 0;
            handle = IntPtr.Zero;
            pendingRequests = 0;
            connectResolvedCallback = null;
            hostLookupCallback = null;
            context.Callback = null;
            context.Waiter = null;
            lookupId = 0;
            socket = null;
            localAddress = null;
            localEndPoint = null;
            remoteAddress = null;
            remoteEndPoint = null;
            anyEndPoint = null;
            packetAddress = null;
            context.Family = AddressFamily.Unknown;
            receivePacketInfo = false;
            context.Handle = IntPtr.Zero;
            context.HandleCount = 0;
            connectResolvedCallback = new AsyncCallback(this.OnConnectResolved);
            hostLookupCallback = new AsyncCallback(this.OnHostLookupComplete);
            context.Callback = new AsyncCallback(this.OnReceive);
            context.Waiter = new WaitCallback(this.WaitForWritable);
        }

        public virtual void ResetState()
        {
            context.RetryCount = 4096;
            receiveBuffer = new byte[4096];
            context.Label = ResponseParser.DecodeStringAlternate(3, 333513041, '\u0089');
            context.TimeoutMs = 0;
            localHost = ResponseParser.DecodeStringAlternate(2, 333513040, 'ô');
            localPort = 0;
            active = false;
            context.Port = TextFormatSettings.GetOsMajorVersion() < 6 ? 65536 : 0;
            sendBufferSize = TextFormatSettings.GetOsMajorVersion() < 6 ? 65536 : 0;
            enabled = true;
            connected = false;
            context.IsClosed = false;
            isIPv6 = false;
            context.IsBusy = false;
            reuseAddress = 0;
            context.IsSecure = false;
            typeOfService = 0;
            errorCode = 0;
            bytesPending = 0;
            handle = IntPtr.Zero;
            pendingRequests = 0;
            lookupId = 0;
            socket = null;
            localAddress = null;
            localEndPoint = null;
            remoteAddress = null;
            remoteEndPoint = null;
            anyEndPoint = null;
            packetAddress = null;
            context.Family = AddressFamily.Unknown;
            receivePacketInfo = false;
        }

        public override void OnDisposing(bool disposing)
        {
            base.OnDisposing(disposing);
            if (handle != IntPtr.Zero)
                SocketRelay.CloseHandle(ref handle);
        }

        protected internal override string ReadValue(QueryParser option)
        {
            if (option.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.LimitVal), 7, 1094140747)))
            {
                if (option.HasNoSeparator())
                    return this.GetBufferSize().ToString();
                this.SetBufferSize(option.GetCharCount());
                return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0016');
            }
            if (option.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IRc2Events), 2, 1094133781)))
            {
                if (option.HasNoSeparator())
                    return this.GetReceiveBufferSize().ToString();
                this.SetReceiveBufferSize(option.GetCharCount());
                return ResponseParser.DecodeStringAlternate(3, 333513041, '\'');
            }
            if (option.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(3, 1116051468, 0)))
            {
                if (option.HasNoSeparator())
                    return this.GetSendBufferSize().ToString();
                this.SetSendBufferSize(option.GetCharCount());
                return ResponseParser.DecodeStringAlternate(5, 333513047, 'Ï');
            }
            if (option.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(4, 5, 675273929)))
            {
                if (option.HasNoSeparator())
                    return ((ConnectionHandler2)this).GetActive().ToString();
                this.SetActive(option.ValidateTokens());
                return ResponseParser.DecodeStringAlternate(6, 333513044, 'Õ');
            }
            if (option.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereTerm._u), 5, 1094140793)))
            {
                if (option.HasNoSeparator())
                    return GetKeepAlive().ToString();
                this.SetReuseAddress(option.GetCharCount());
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.EXPR), 2, 1094140781)))
            {
                if (option.HasNoSeparator())
                    return this.GetStatusText().ToString();
                this.SetFlags(option.GetCharCount());
                return ResponseParser.DecodeStringAlternate(2, 333513040, 'N');
            }
            if (option.ContainsValue(ResponseParser.DecodeStringFromTable(8, 851919579, '\u0013')))
            {
                if (option.HasNoSeparator())
                    return this.GetDontFragment().ToString();
                this.SetDontFragment(option.ValidateTokens());
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u009A');
            }
            if (option.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(VectorMirorelItem), 3, 1094140775)))
            {
                if (option.HasNoSeparator())
                    return Convert.ToString(GetStatusDetail());
                this.SetSocket(option.GetSourceText());
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'Ñ');
            }
            if (option.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991511587, '\u008E', 1)))
            {
                if (option.HasNoSeparator())
                    return isIPv6.ToString();
                if (option.GetSourceText().Trim() == "2")
                {
                    isIPv6 = true;
                    ipVersion = 2;
                }
                else
                {
                    isIPv6 = option.ValidateTokens();
                    ipVersion = isIPv6 ? 1 : 0;
                }
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079326964, 5, 0, 13L)))
            {
                if (option.HasNoSeparator())
                    return errorCode.ToString();
                string text = option.GetSourceText();
                if (StringDecoder.EqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(2, 333558247, 'ã')))
                    errorCode = 0;
                else if (StringDecoder.EqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(8, 333558174, 'å')))
                    errorCode = 1;
                else if (StringDecoder.EqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(5, 333558150, '=')))
                    errorCode = 2;
                else if (StringDecoder.EqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(8, 333558201, 'n')))
                    errorCode = 3;
                else if (StringDecoder.EqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(1, 333558179, 'd')))
                    errorCode = 4;
                else if (StringDecoder.EqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(1, 333558187, 'n')))
                    errorCode = 5;
                else
                    errorCode = (short)option.GetCharCount();
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079326957, 13, 8, 2L)))
            {
                if (option.HasNoSeparator())
                    return receivePacketInfo ? nsoftware.IPWorks.ECertMgr.DecodeString(0, 2, 675263340) : MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ö', 278968234);
                receivePacketInfo = option.ValidateTokens();
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0080', 278951471)))
            {
                if (option.HasNoSeparator())
                    return packetAddress != null ? packetAddress.ToString() : ResponseParser.DecodeStringAlternate(4, 333513046, 'ç');
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.DoneProcToken), 2, 1094140695)))
            {
                if (option.HasNoSeparator())
                    return bytesPending.ToString();
                bytesPending = option.GetCharCount();
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u0017', 278922642)))
            {
                if (option.HasNoSeparator())
                    return this.GetConnectionInfo();
                this.Connect(option.GetSourceText());
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IValue), 5, 1094133790)))
            {
                if (option.HasNoSeparator())
                    return this.GetLocalPort().ToString();
                this.SetLocalPort(option.GetCharCount());
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(1, 0, 675248010)))
            {
                if (option.HasNoSeparator())
                    return ((int)context.Family).ToString();
                context.Family = (AddressFamily)option.GetCharCount();
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            if (option.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(7, 1116068550, 7)))
            {
                if (option.HasNoSeparator())
                    return dontFragment ? nsoftware.IPWorks.ECertMgr.DecodeString(11, 8, 675263334) : MelmeTro.core.MIMEPart.DecodeString(null, 4, 'd', 278968234);
                dontFragment = option.ValidateTokens();
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            }
            return base.ReadValue(option);
        }

        internal void SetSocket(object value)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active)
                    this.CloseSocket();
                socket = (Socket)value;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal object GetStatusDetail()
        {
            return socket;
        }

        internal void Send(byte[] bytes) { this.SendTo(bytes, 0, bytes.Length); }

        internal virtual int GetKeepAlive()
        {
            if (active)
            {
                try { reuseAddress = (int)socket.GetSocketOption((socket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.ReuseAddress); } catch { }
            }
            return reuseAddress;
        }

        internal virtual void SetReuseAddress(int value)
        {
            reuseAddress = (value >= 0 && value <= 255) ? value : 255;
            if (active && value != 0)
            {
                try { socket.SetSocketOption((socket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.ReuseAddress, value); }
                catch (Exception e) { throw new AppException(700, ResponseParser.DecodeStringFromTable(8, 851907104, '=') + AppException.GetMessage(e)); }
            }
        }

        internal int GetStatusText()
        {
            if (active)
            {
                try { typeOfService = (int)socket.GetSocketOption((socket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.TypeOfService); } catch { }
            }
            return typeOfService;
        }

        internal void SetFlags(int priorityflags)
        {
            typeOfService = priorityflags;
            if (!active) return;
            try { socket.SetSocketOption((socket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.TypeOfService, priorityflags); }
            catch (Exception e) { throw new AppException(700, ResponseParser.DecodeStringAlternate(7, 333557847, '¹') + AppException.GetMessage(e)); }
        }

        internal override void FlushPending()
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                base.FlushPending();
                this.CloseSocket();
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal void SetStatusBit(bool vActive)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (vActive)
                {
                    if (this.GetStatusMessage())
                        throw new AppException(104, ResponseParser.DecodeStringFromTable(6, 851907017, '¸'));
                    this.OpenSocket();
                }
                else if (this.GetStatusMessage())
                {
                    this.CloseSocket();
                }

                active = vActive;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal virtual bool GetStatusMessage()
        {
            bool status;
            System.Threading.Monitor.Enter(Payload);
            try
            {
                status = active;
            }
            finally { System.Threading.Monitor.Exit(Payload); }

            return status;
        }

        protected virtual void GetStopRequested()
        {
            try
            {
                if (context.Port > 2048)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, context.Port);
                }
            }
            catch
            {
                try
                {
                    context.Port = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
                }
                catch
                {
                }
            }
            try
            {
                if (sendBufferSize > 2048)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
                }
            }
            catch
            {
                try
                {
                    sendBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
                }
                catch
                {
                }
            }
            try
            {
                if (context.IsClosed)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, context.IsClosed);
                }
            }
            catch
            {
                try
                {
                    context.IsClosed = (bool)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute);
                }
                catch
                {
                }
            }
            try
            {
                socket.SetSocketOption((socket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.TypeOfService, typeOfService);
            }
            catch
            {
                try
                {
                    typeOfService = (int)socket.GetSocketOption((!isIPv6 ? SocketOptionLevel.IP : SocketOptionLevel.IPv6), SocketOptionName.TypeOfService);
                }
                catch
                {
                }
            }
            try
            {
                this.SetReuseAddress(reuseAddress);
            }
            catch
            {
                reuseAddress = this.GetKeepAlive();
            }
            if (((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 0) != this.GetActive())
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, (this.GetActive() ? 1 : 0));
            }
        }

        protected virtual bool GetWorkerThread()
        {
            return false;
        }

        protected IPAddress StopThreads()
        {
            long ip = ((remoteAddress == null) ? 0L : remoteAddress.Address);
            IList ips = AddressCollector.CollectAddresses(true);
            if (ip > 0L)
            {
                for (int i = 0; i < ips.Count; i++)
                {
                    IPAddress addr = (IPAddress)ips[i];
                    if (ip == addr.Address) return addr;
                }
            }

            for (int i = 0; i < ips.Count; i++)
            {
                IPAddress addr = (IPAddress)ips[i];
                string text = addr.ToString();
                if (text.StartsWith(MelmeTro.core.MIMEPart.DecodeString(null, 1, 't', 278968156))) continue;
                if (text.StartsWith(MelmeTro.core.MIMEPart.DecodeString(null, 8, '_', 278951482)) || text.IndexOf(ResponseParser.DecodeStringAlternate(3, 333557836, '<')) > -1) continue;
                if (!text.StartsWith(MelmeTro.core.ConnectionOption.DecodeString(15, 1116068594, 2))) return addr;
            }

            throw new AppException(118, TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyValueFilter), 3, 1094140677));
        }

        protected virtual bool PumpWorker()
        {
            return true;
        }

        protected bool GetActive()
        {
            return (remoteAddress == IPAddress.Broadcast);
        }

        protected virtual void GetCounter()
        {
            if (remoteEndPoint == null)
            {
                if (remoteAddress == null) throw new AppException(102, nsoftware.IPWorks.ECertMgr.DecodeString(15, 6, 675231963));
                if (context.TimeoutMs == 0) throw new AppException(116, MelmeTro.Formatters.toitalic.DecodeString(991498353, 'C', 6));
                remoteEndPoint = new IPEndPoint(remoteAddress, context.TimeoutMs);
            }
        }

        protected virtual string GetIPVersionName()
        {
            if (isIPv6) return ResponseParser.DecodeStringAlternate(1, 333513043, '%');
            else return QueryExecutor4.GetHostNameSafe(500, 387);
        }

        protected virtual AddressFamily GetAddressFamily()
        {
            if ((int)context.Family < 0)
            {
                if (isIPv6)
                    return AddressFamily.InterNetworkV6;
                else
                    return AddressFamily.InterNetwork;
            }
            return context.Family;
        }

        protected virtual SocketType GetSocketType()
        {
            return SocketType.Dgram;
        }

        protected virtual ProtocolType GetProtocolType()
        {
            return ProtocolType.Udp;
        }

        protected virtual void OpenSocket()
        {
            try
            {
                if (socket == null)
                    socket = new Socket(GetAddressFamily(), GetSocketType(), GetProtocolType());
                if (context.IsSecure)
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                if (dontFragment)
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DontFragment, 1);
                if (localAddress == null && localHost.Length == 0)
                {
                    if (context.Label == nsoftware.IPWorks.ECertMgr.DecodeString(2, 3, 675258408) || context.Label == MelmeTro.core.MIMEPart.DecodeString(null, 1, 'J', 278955652))
                        this.Connect(nsoftware.IPWorks.ECertMgr.DecodeString(15, 2, 675258409));
                    else if (isIPv6 && (context.Label == MelmeTro.core.MIMEPart.DecodeString(null, 4, '\t', 278951478) || context.Label == MelmeTro.core.MIMEPart.DecodeString(null, 2, 'Ä', 278951478)))
                        this.Connect(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0093', 278951473));
                    else
                        this.Connect(this.GetIPVersionName());
                }
                if (localAddress == null)
                {
                    if (!isIPv6)
                        localAddress = GetWorkerThread() ? StopThreads() : IPAddress.Any;
                    else
                        localAddress = IPAddress.IPv6Any;
                }
                localEndPoint = new IPEndPoint(localAddress, localPort);
                socket.Bind(localEndPoint);
                GetStopRequested();
                if (connected)
                {
                    this.GetCounter();
                    socket.Connect(remoteEndPoint);
                    localEndPoint = socket.LocalEndPoint;
                    remoteEndPoint = socket.RemoteEndPoint;
                }
                socket.Blocking = false;
                anyEndPoint = null;
                receiveBuffer = new byte[context.RetryCount];
                this.BeginReceive();
                context.IsBusy = true;
            }
            catch (Exception e)
            {
                this.CloseSocket();
                throw new AppException(e);
            }
        }

        protected virtual void CloseSocket()
        {
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch { }
                try
                {
                    socket.Close();
                }
                catch { }
            }
            socket = null;
            context.IsBusy = false;
        }

        internal void SetConnected3(bool v)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active) throw new AppException(117, DaemonDataSourceFactory.ResolveName('y', 0, 1485165311, typeof(AccessFlag)));
                connected = v;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal bool IsConnected5()
        {
            return connected;
        }

        internal void SetBufferSize(int size)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active)
                {
                    throw new AppException(112, MelmeTro.Formatters.toitalic.DecodeString(991500232, '8', 7));
                }
                context.RetryCount = size;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal int GetBufferSize()
        {
            return context.RetryCount;
        }

        internal virtual void SendTo(byte[] bytes, int off, int len)
        {
            if (bytes == null || len == 0)
            {
                return;
            }
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (!context.IsBusy) throw new AppException(135, ReturnValueCommand.DecodeTableEntry(1079440773, 14, 4, 0L));
                if (!active) throw new AppException(109, ReturnValueCommand.DecodeTableEntry(1079327002, 7, 1, 14L));
                try
                {
                    context.IsBusy = false;
                    this.GetCounter();
                    socket.SendTo(bytes, off, len, SocketFlags.None, remoteEndPoint);
                    this.Tick(len);
                    context.IsBusy = true;
                }
                catch (Exception e)
                {
                    if ((e is SocketException) && AppException.GetErrorCode(e) == 10035)
                    {
                        ThreadPool.QueueUserWorkItem(context.Waiter, socket);
                        throw new AppException(135, ReturnValueCommand.DecodeTableEntry(1079440775, 25, 6, 12L));
                    }
                    context.IsBusy = true;
                    throw new AppException(e);
                }
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        private void WaitForWritable(object state)
        {
            if (socket == null || state != (object)socket) return;

            while (!context.IsBusy)
            {
                try
                {
                    context.IsBusy = socket.Poll(10000, SelectMode.SelectWrite);
                    base.WaitForDelay(1);
                }
                catch (Exception)
                {
                }
            }

            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (state != (object)socket) return;
                context.IsBusy = true;
                try
                {
                    this.OnReady();
                }
                catch
                {
                }
                NetworkUtilities.DisposeObject(Payload);
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal virtual void SendChecked(byte[] bytes)
        {
            if (bytes != null && bytes.Length != 0)
                SendTo(bytes, 0, bytes.Length);
        }

        internal void SetDontRoute(bool value)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active)
                {
                    try { socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, value); }
                    catch (Exception e) { throw new AppException(700, MelmeTro.core.ConnectionOption.DecodeString(1, 1116068581, 0) + AppException.GetMessage(e)); }
                }
                context.IsClosed = value;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal bool GetDontRoute()
        {
            if (active)
            {
                try
                {
                    context.IsClosed = (bool)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute);
                }
                catch
                {
                }
            }
            return context.IsClosed;
        }

        public bool GetDontFragment()
        {
            return context.IsSecure;
        }

        public void SetDontFragment(bool v)
        {
            context.IsSecure = v;
        }

        internal void SetReceiveBufferSize(int newVar)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active)
                {
                    try
                    {
                        if (newVar > 2048)
                        {
                            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, newVar);
                        }
                    }
                    catch (Exception e) { throw new AppException(700, DaemonDataSourceFactory.ResolveName('ö', 5, 1485165248, typeof(MelmeTro.core.IErrorParser)) + AppException.GetMessage(e)); }
                }
                context.Port = newVar;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal int GetReceiveBufferSize()
        {
            return context.Port;
        }

        internal void SetSendBufferSize(int newVar)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active)
                {
                    try
                    {
                        if (newVar > 2048)
                        {
                            socket.SetSocketOption(SocketOptionLevel.Udp, SocketOptionName.SendBuffer, newVar);
                        }
                    }
                    catch (Exception e) { throw new AppException(700, MelmeTro.Formatters.toitalic.DecodeString(991500042, '\u0085', 2) + AppException.GetMessage(e)); }
                }
                sendBufferSize = newVar;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal int GetSendBufferSize()
        {
            return sendBufferSize;
        }

        internal void Connect(string host)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active) throw new AppException(107, TDS.Core.TDS_Token.DecodeCachedString(typeof(ReportWriter2), 7, 1094141139));
                lookupId++;
                localAddress = null;
                localEndPoint = null;
                localHost = host != null ? host : ResponseParser.DecodeStringAlternate(6, 333513044, '\u008F');
                if (localHost.Length == 0) return;
                if (IPAddress.TryParse(host, out localAddress))
                {
                    if (ipVersion == 2)
                        isIPv6 = (localAddress.AddressFamily == AddressFamily.InterNetworkV6);
                    return;
                }
                this.Shutdown();
                Dns.BeginGetHostEntry(localHost, connectResolvedCallback, lookupId);
                while (localAddress == null)
                {
                    this.WaitForDelay(100);
                }
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal void OnConnectResolved(IAsyncResult result)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (!this.lookupId.Equals(result.AsyncState)) return;

                try
                {
                    IPHostEntry hostinfo = Dns.EndGetHostEntry(result);
                    localAddress = hostinfo.AddressList[0];
                    for (int i = 0; i < hostinfo.AddressList.Length; i++)
                    {
                        if (hostinfo.AddressList[i].AddressFamily != (isIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) continue;
                        localAddress = hostinfo.AddressList[i];
                        break;
                    }
                    if (ipVersion == 2)
                        isIPv6 = (localAddress.AddressFamily == AddressFamily.InterNetworkV6);
                    localHost = localAddress.ToString();
                }
                catch (Exception e)
                {
                    PendingError = new AppException(e);
                }
                NetworkUtilities.DisposeObject(Payload);
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal string GetConnectionInfo()
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active && socket != null)
                    return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                return GetIPVersionName();
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal void SetLocalPort(int newVar)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active) throw new AppException(106, MelmeTro.core.ConnectionOption.DecodeString(newVar, 1116050617, 3));
                localEndPoint = null;
                localPort = newVar;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal int GetLocalPort()
        {
            int value;
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active)
                {
                    value = ((IPEndPoint)socket.LocalEndPoint).Port;
                }
                else
                {
                    value = localPort;
                }
            }
            finally { System.Threading.Monitor.Exit(Payload); }
            return value;
        }

        public virtual void Bind(string vDottedHost)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active && connected) throw new AppException(101, nsoftware.IPWorks.ECertMgr.DecodeString(15, 1, 675233417));
                lookupId++;
                remoteAddress = null;
                remoteEndPoint = null;
                context.Label = vDottedHost != null ? vDottedHost : ResponseParser.DecodeStringAlternate(7, 333513045, '&');
                if (context.Label.Length == 0)
                    return;

                int broadcast;
                if (socket != null)
                {
                    broadcast = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast);
                    if (broadcast != 0)
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 0);
                }

                if (vDottedHost == MelmeTro.core.ConnectionOption.DecodeString(12, 1116068636, 5))
                {
                    remoteAddress = IPAddress.Broadcast;
                    if (socket != null)
                    {
                        broadcast = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast);
                        if (broadcast != 1)
                            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    }
                    return;
                }

                if (IPAddress.TryParse(context.Label, out remoteAddress))
                {
                    if (ipVersion == 2)
                        isIPv6 = (remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
                    if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
                        localAddress = null;
                    return;
                }

                PendingError = null;
                Dns.BeginGetHostEntry(context.Label, hostLookupCallback, lookupId);
                while (remoteAddress == null && PendingError == null)
                {
                    this.WaitForDelay(100);
                }
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal void OnHostLookupComplete(IAsyncResult result)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (!this.lookupId.Equals(result.AsyncState)) return;

                try
                {
                    IPHostEntry hostinfo = Dns.EndGetHostEntry(result);
                    for (int i = 0; i < hostinfo.AddressList.Length; i++)
                    {
                        if (hostinfo.AddressList[i].AddressFamily != (isIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) continue;
                        remoteAddress = hostinfo.AddressList[i];
                        break;
                    }
                    if (ipVersion == 2 && remoteAddress != null)
                    {
                        isIPv6 = (remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
                        if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
                            localAddress = null;
                    }
                    if (remoteAddress == null)
                    {
                        throw new AppException(102, (isIPv6 ? ResponseParser.DecodeStringAlternate(8, 333557876, 'µ') : ResponseParser.DecodeStringAlternate(6, 333557872, 'ì')) + ResponseParser.DecodeStringFromTable(8, 851907034, 'Ã'));
                    }
                    context.Label = remoteAddress.ToString();
                }
                catch (Exception e)
                {
                    PendingError = new AppException(e);
                }
                NetworkUtilities.DisposeObject(Payload);
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal string GetHostName()
        {
            return context.Label;
        }

        internal void SetRemotePort(int newVar)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (active && connected) throw new AppException(100, ResponseParser.DecodeStringFromTable(1, 851919879, 'Í'));
                remoteEndPoint = null;
                context.TimeoutMs = newVar;
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        internal int GetRemotePort()
        {
            return context.TimeoutMs;
        }

        public virtual void SetEnabled(bool v)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                enabled = v;
                NetworkUtilities.DisposeObject(Payload);
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        public virtual bool IsEnabled()
        {
            return enabled;
        }

        internal void BeginReceive()
        {
            bool started = false;
            while (socket != null && !started)
            {
                try
                {
                    if (isIPv6)
                        anyEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
                    else
                        anyEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    if (receivePacketInfo)
                        socket.BeginReceiveMessageFrom(receiveBuffer, 0, context.RetryCount, SocketFlags.None, ref anyEndPoint, context.Callback, socket);
                    else
                        socket.BeginReceiveFrom(receiveBuffer, 0, context.RetryCount, SocketFlags.None, ref anyEndPoint, context.Callback, socket);
                    started = true;
                }
                catch (Exception e)
                {
                    AppException error = new AppException(e);
                    FireError(error.GetCode(), error.GetDescription());
                }
            }
        }

        private void OnReceive(IAsyncResult a)
        {
            System.Threading.Monitor.Enter(Payload);
            try
            {
                if (a.AsyncState != (object)socket) return;

                try
                {
                    int len;
                    if (receivePacketInfo)
                    {
                        SocketFlags flags = SocketFlags.None;
                        IPPacketInformation ipPacketInfo;
                        len = socket.EndReceiveMessageFrom(a, ref flags, ref anyEndPoint, out ipPacketInfo);
                        packetAddress = ipPacketInfo.Address;
                    }
                    else
                    {
                        len = socket.EndReceiveFrom(a, ref anyEndPoint);
                    }

                    byte[] buffer = new byte[len];
                    Array.Copy(receiveBuffer, 0, buffer, 0, len);
                    this.Tick(len);
                    IPEndPoint ripEndPoint = (IPEndPoint)anyEndPoint;
                    string remoteip = ripEndPoint.Address.ToString();
                    int remoteport = ripEndPoint.Port;
                    OnDataIn(buffer, remoteip, remoteport);

                    while (!enabled)
                    {
                        NetworkUtilities.ApplySetting(Payload, 100);
                        if (a.AsyncState != (object)socket) return;
                    }
                    if (a.AsyncState != (object)socket) return;
                }
                catch (Exception e)
                {
                    int errCode = 0;
                    if (e is SocketException)
                        errCode = ((SocketException)e).ErrorCode;
                    if (errCode == 10054)
                        this.RaiseError(errCode, MelmeTro.core.MIMEPart.DecodeString(null, 1, 'ù', 278951451));
                    else if (errCode != 10035 && errCode != 10038)
                        this.RaiseError(errCode, ResponseParser.DecodeStringFromTable(1, 851906956, 'E') + e.Message);
                }
                this.BeginReceive();
            }
            finally { System.Threading.Monitor.Exit(Payload); }
        }

        public virtual void RaiseError(int a, string b) { FireError(a, b); }
        public virtual void OnDataIn(byte[] a, string b, int c) { }
        public virtual void OnReady() { }
        public override void FireError(int ErrorCode, string Description) { }
    }
}
