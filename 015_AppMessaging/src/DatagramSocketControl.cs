/*
 * Wraps a UDP Socket as a configurable control. Settings are kept in fields while the control is
 * inactive and are pushed onto the live socket once it is open. SetControlActive(true) runs
 * OpenSocket, which creates or adopts the socket, binds it, applies options, optionally connects,
 * switches it to non-blocking and arms the receive loop. Datagrams flow from BeginReceive through
 * OnReceiveCompleted into the OnDataReceived hook, which then re-arms the next receive. Sends go
 * through SendDatagram, which on a would-block error hands off to a background poller that ends in
 * OnWritable. Most state changes lock base.a, and callbacks compare their socket with UdpSocket so
 * that work tied to a closed socket stops.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace App.Messaging
{
    /// <summary>
    /// Most getters read the live socket option while active and fall back to the cached field
    /// otherwise; most setters refuse changes while active or write through to the socket.
    /// </summary>
    internal class DatagramSocketControl : BaseCodec
    {
        public const int ActiveControlErrorCode = 104;

        public const int LocalPortChangeErrorCode = 106;

        public const int LocalHostChangeErrorCode = 107;

        private int remotePort;

        private int localPort;

        public const int ControlNotActiveErrorCode = 109;

        /// <summary>
        /// Set by SetControlActive only after OpenSocket succeeds, so it is still false while
        /// OpenSocket runs. That is why setters that throw while active, such as SetLocalHost, can
        /// be called from inside OpenSocket.
        /// </summary>
        private bool active;

        public const int MaxPacketSizeErrorCode = 112;

        /// <summary>
        /// When true, OpenSocket connects UdpSocket to the remote endpoint right after binding, and
        /// SetRemoteHost and SetRemotePort then throw while active.
        /// </summary>
        private bool connectAfterBind;

        private bool dontRoute;

        protected bool UseIPv6;

        /// <summary>
        /// Values 0 and 1 just mirror UseIPv6. Value 2 is set by writing "2" to the UseIPv6
        /// property, and it lets SetLocalHost and SetRemoteHost switch UseIPv6 to the family of a
        /// literal address.
        /// </summary>
        protected int IpVersionMode;

        /// <summary>
        /// Acts as a send gate. SendDatagram clears it during a send. After a would-block error it
        /// stays false until PollUntilWritable sees the socket ready again, and CloseSocket always
        /// clears it.
        /// </summary>
        private bool writable;

        protected int TimeToLive;

        private bool shareLocalPort;

        private bool dontFragment;

        protected int TypeOfService;

        protected short QosTrafficType;

        protected int ExtraValue;

        protected IntPtr NativeHandle = IntPtr.Zero;

        protected int PendingValue;

        public const int PropertyChangeActiveErrorCode = 117;

        public const int LinkLocalAddressErrorCode = 118;

        /// <summary>
        /// Incremented by SetLocalHost and SetRemoteHost and zeroed by ResetState4.
        /// </summary>
        private int hostChangeCount;

        public const int SocketReservedErrorCode = 307;

        public const int SocketSpareErrorCode = 308;

        protected Socket UdpSocket;

        protected IPAddress LocalAddress;

        protected EndPoint LocalEndPoint;

        protected IPAddress RemoteAddress;

        protected EndPoint RemoteEndPoint;

        /// <summary>
        /// Wildcard endpoint handed to each receive. Once it is non-null, GetRemoteHost reports
        /// this endpoint's address instead of the configured host text.
        /// </summary>
        protected EndPoint ReceiveEndPoint;

        /// <summary>
        /// Address a received datagram was sent to. It is filled only when capturePacketInfo makes
        /// receives use ReceiveMessageFromAsync.
        /// </summary>
        private IPAddress destinationAddress;

        private bool capturePacketInfo;

        /// <summary>
        /// Length of the receive buffer that OpenSocket allocates, and so the most bytes one
        /// receive can deliver.
        /// </summary>
        private int maxPacketSize = 4096;

        private byte[] receiveBuffer = new byte[4096];

        private string remoteHost = "";

        private string localHost = "";

        /// <summary>
        /// On PlatformLevel 6 or higher the default is 0. That is below the 2048 threshold in
        /// ApplySocketOptions, so the system buffer size is left alone. Otherwise 65536 bytes are
        /// requested.
        /// </summary>
        private int inBufferSize = ((EmptyArrays.PlatformLevel() >= 6) ? 0 : 65536);

        private int outBufferSize = ((EmptyArrays.PlatformLevel() >= 6) ? 0 : 65536);

        private bool receiveEnabled = true;

        /// <summary>
        /// AddressFamily.Unknown is -1, so by default GetContentKeyAlias ignores this field and
        /// picks the family from UseIPv6.
        /// </summary>
        private AddressFamily addressFamily = AddressFamily.Unknown;

        /// <summary>
        /// Like most codes here, this value is also written as a literal at its throw site, so the
        /// constant and the literal must change together.
        /// </summary>
        public const int RemotePortChangeErrorCode = 100;

        public const int RemoteHostChangeErrorCode = 101;

        public const int RemoteAddressInvalidErrorCode = 102;

        public const int RemotePortZeroErrorCode = 116;

        public const int WouldBlockErrorCode = 135;

        internal DatagramSocketControl(object owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Returns the fields to their construction defaults, including the platform-dependent
        /// buffer sizes. It nulls UdpSocket without calling CloseSocket.
        /// </summary>
        public virtual void ResetState4()
        {
            maxPacketSize = 4096;
            receiveBuffer = new byte[4096];
            remoteHost = "";
            remotePort = 0;
            localHost = "";
            localPort = 0;
            active = false;
            inBufferSize = ((EmptyArrays.PlatformLevel() >= 6) ? 0 : 65536);
            outBufferSize = ((EmptyArrays.PlatformLevel() >= 6) ? 0 : 65536);
            receiveEnabled = true;
            connectAfterBind = false;
            dontRoute = false;
            UseIPv6 = false;
            writable = false;
            TimeToLive = 0;
            shareLocalPort = false;
            TypeOfService = 0;
            QosTrafficType = 0;
            ExtraValue = 0;
            NativeHandle = IntPtr.Zero;
            PendingValue = 0;
            hostChangeCount = 0;
            UdpSocket = null;
            LocalAddress = null;
            LocalEndPoint = null;
            RemoteAddress = null;
            RemoteEndPoint = null;
            ReceiveEndPoint = null;
            destinationAddress = null;
            addressFamily = AddressFamily.Unknown;
            capturePacketInfo = false;
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Dispatches a named property request. A read returns the value as text, while a write
        /// applies the request's value and returns an empty string. Unknown names go to the base
        /// class. Write branches in the else-if chain that don't return fall through to the final
        /// empty-string return.
        /// </summary>
        protected internal override string GetContentText(ConfigRequest request)
        {
            if (request.IsNamed("MaxPacketSize"))
            {
                if (!request.IsRead())
                {
                    SetMaxPacketSize(request.GetInt());
                    return "";
                }

                return string.Concat(GetMaxPacketSize());
            }

            if (request.IsNamed("InBufferSize"))
            {
                if (!request.IsRead())
                {
                    SetInBufferSize(request.GetInt());
                    return "";
                }

                return string.Concat(GetInBufferSize());
            }

            if (request.IsNamed("OutBufferSize"))
            {
                if (!request.IsRead())
                {
                    SetOutBufferSize(request.GetInt());
                    return "";
                }

                return string.Concat(GetOutBufferSize());
            }

            if (request.IsNamed("AbsoluteTimeout"))
            {
                if (!request.IsRead())
                {
                    SetReusePiSslSession(request.GetBool());
                    return "";
                }

                return this.GetHashAlgorithm().ToString() ?? "";
            }

            if (request.IsNamed("TimeToLive"))
            {
                if (request.IsRead())
                {
                    return string.Concat(GetTimeToLive());
                }

                // SetTimeToLive caches any value outside 0..255 as 255, and the write then falls
                // through to the empty return at the end.
                SetTimeToLive(request.GetInt());
            }
            else if (request.IsNamed("QOSFlags"))
            {
                if (!request.IsRead())
                {
                    SetQosFlags(request.GetInt());
                    return "";
                }

                return string.Concat(GetQosFlags());
            }
            else if (request.IsNamed("ShareLocalPort"))
            {
                if (!request.IsRead())
                {
                    SetShareLocalPort(request.GetBool());
                    return "";
                }

                return GetShareLocalPort().ToString() ?? "";
            }
            else if (request.IsNamed("SocketHandle"))
            {
                if (!request.IsRead())
                {
                    AttachSocket(request.GetRawValue());
                    return "";
                }

                return string.Concat(GetLevel());
            }
            else if (request.IsNamed("UseIPv6"))
            {
                if (request.IsRead())
                {
                    return UseIPv6.ToString() ?? "";
                }

                // The raw text "2" is checked before GetBool. For example, "2" gives UseIPv6 true
                // and IpVersionMode 2, "true" gives mode 1, and "false" gives mode 0.
                if (request.GetRawValue().Trim().Equals(string.Concat(2)))
                {
                    UseIPv6 = true;
                    IpVersionMode = 2;
                }
                else
                {
                    UseIPv6 = request.GetBool();
                    IpVersionMode = (UseIPv6 ? 1 : 0);
                }
            }
            else if (request.IsNamed("QOSTrafficType"))
            {
                if (request.IsRead())
                {
                    return string.Concat(QosTrafficType);
                }

                // Names match case-insensitively and map to 0 through 5, so "voice" stores 4. Any
                // other text is read as an integer and cast to short.
                if (StringUtil2.EqualsIgnoreCase(request.GetRawValue(), "BestEffort"))
                {
                    QosTrafficType = 0;
                }
                else if (StringUtil2.EqualsIgnoreCase(request.GetRawValue(), "Background"))
                {
                    QosTrafficType = 1;
                }
                else if (StringUtil2.EqualsIgnoreCase(request.GetRawValue(), "ExcellentEffort"))
                {
                    QosTrafficType = 2;
                }
                else if (StringUtil2.EqualsIgnoreCase(request.GetRawValue(), "AudioVideo"))
                {
                    QosTrafficType = 3;
                }
                else if (StringUtil2.EqualsIgnoreCase(request.GetRawValue(), "Voice"))
                {
                    QosTrafficType = 4;
                }
                else if (StringUtil2.EqualsIgnoreCase(request.GetRawValue(), "Control"))
                {
                    QosTrafficType = 5;
                }
                else
                {
                    QosTrafficType = (short)request.GetInt();
                }
            }
            else if (request.IsNamed("CaptureIPPacketInfo"))
            {
                if (request.IsRead())
                {
                    bool flag = capturePacketInfo;
                    if (!flag)
                    {
                        return "False";
                    }

                    return "True";
                }

                // Takes effect at the next BeginReceive, which chooses ReceiveMessageFromAsync
                // when this is set.
                capturePacketInfo = request.GetBool();
            }
            else if (request.IsNamed("DestinationAddress"))
            {
                if (request.IsRead())
                {
                    if (destinationAddress != null)
                    {
                        return destinationAddress.ToString();
                    }

                    return "";
                }
            }
            else if (request.IsNamed(""))
            {
                if (request.IsRead())
                {
                    return string.Concat(ExtraValue);
                }

                ExtraValue = request.GetInt();
            }
            else if (request.IsNamed("LocalHost"))
            {
                if (request.IsRead())
                {
                    return GetLocalHost();
                }

                // Throws while active. A non-literal host name is resolved here, synchronously,
                // rather than when the socket opens.
                SetLocalHost(request.GetRawValue());
            }
            else if (request.IsNamed("LocalPort"))
            {
                if (request.IsRead())
                {
                    return string.Concat(GetLocalPort());
                }

                // Zero lets the system choose the port at bind time. GetLocalPort reports the
                // chosen port once the control is active.
                SetLocalPort(request.GetInt());
            }
            else if (request.IsNamed("AddressFamily"))
            {
                if (request.IsRead())
                {
                    return string.Concat((int)addressFamily);
                }

                // The integer is cast directly. Any non-negative value overrides the UseIPv6
                // choice when OpenSocket creates the socket.
                addressFamily = (AddressFamily)request.GetInt();
            }
            else if (request.IsNamed("DontFragment"))
            {
                if (request.IsRead())
                {
                    bool flag = dontFragment;
                    if (!flag)
                    {
                        return "False";
                    }

                    return "True";
                }

                // Read only when OpenSocket creates a new socket, so a change made while active
                // applies at the next activation.
                dontFragment = request.GetBool();
            }
            else
            {
                return base.GetContentText(request);
            }

            return "";
        }

        /// <summary>
        /// Supplies a ready socket for the next OpenSocket, which keeps it and reads its endpoints
        /// instead of creating and binding one. If the control is active, the current socket is
        /// closed first.
        /// </summary>
        internal void AttachSocket(object socket)
        {
            lock (base.a)
            {
                if (active)
                {
                    CloseSocket();
                }

                UdpSocket = (Socket)socket;
            }
        }

        /// <summary>
        /// Returns the current socket, which is null while none is open or attached.
        /// </summary>
        internal object GetLevel()
        {
            return UdpSocket;
        }

        internal void SendBytes(byte[] data)
        {
            SendDatagram(data, 0, data.Length);
        }

        /// <summary>
        /// While active, refreshes the cache from the socket using the IPv6 or IP level that
        /// matches the socket's family. Read failures are ignored, and the last cached value is
        /// returned.
        /// </summary>
        internal virtual int GetTimeToLive()
        {
            if (active)
            {
                try
                {
                    TimeToLive = (int)UdpSocket.GetSocketOption((UdpSocket.AddressFamily == AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive);

                }
                catch
                {
                }
            }

            return TimeToLive;
        }

        /// <summary>
        /// Values outside 0..255 are cached as 255, but the socket receives value unchanged; for
        /// example, 300 caches 255 and passes 300 to SetSocketOption. Zero is cached without
        /// touching the socket. A socket failure becomes CodedException 700 after the cache has
        /// already been updated.
        /// </summary>
        internal virtual void SetTimeToLive(int value)
        {
            TimeToLive = ((value >= 0 && value <= 255) ? value : 255);
            if (active && value != 0)
            {
                try
                {
                    UdpSocket.SetSocketOption((UdpSocket.AddressFamily == AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, value);

                }
                catch (Exception ex)
                {
                    string str = "Could not set TimetoLive: " + CodedException.GetMessage(ex);

                    throw new CodedException(700, str);
                }
            }
        }

        /// <summary>
        /// Same read-back pattern as GetTimeToLive, applied to the TypeOfService option.
        /// </summary>
        internal int GetQosFlags()
        {
            if (active)
            {
                try
                {
                    TypeOfService = (int)UdpSocket.GetSocketOption((UdpSocket.AddressFamily == AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService);

                }
                catch
                {
                }
            }

            return TypeOfService;
        }

        /// <summary>
        /// The value is cached before the socket call, so it stays cached even when the call fails,
        /// and ApplySocketOptions tries it again at the next OpenSocket.
        /// </summary>
        internal void SetQosFlags(int value)
        {
            TypeOfService = value;
            if (active)
            {
                try
                {
                    UdpSocket.SetSocketOption((UdpSocket.AddressFamily == AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, value);

                }
                catch (Exception ex)
                {
                    string str = "Could not set QOSFlags: " + CodedException.GetMessage(ex);

                    throw new CodedException(700, str);
                }
            }
        }

        /// <summary>
        /// The base close logic and CloseSocket both run under base.a, so neither interleaves with
        /// receive or send code that also locks it.
        /// </summary>
        internal override void CloseSocketOverride()
        {
            lock (base.a)
            {
                base.CloseSocketOverride();
                CloseSocket();
            }
        }

        /// <summary>
        /// Opening happens before active is assigned. If OpenSocket throws, active keeps its old
        /// value and the exception propagates. Turning off an inactive control only stores false.
        /// </summary>
        internal void SetControlActive(bool value)
        {
            lock (base.a)
            {
                if (value)
                {
                    if (GetParseFlags())
                    {
                        throw new CodedException(ActiveControlErrorCode, "Control is already Active.");
                    }

                    OpenSocket();
                }
                else if (GetParseFlags())
                {
                    CloseSocket();
                }

                active = value;
            }
        }

        /// <summary>
        /// Virtual, so subclasses can change what SetControlActive treats as already active.
        /// </summary>
        internal virtual bool GetParseFlags()
        {
            lock (base.a)
            {
                return active;
            }
        }

        /// <summary>
        /// Called by OpenSocket right after Bind. Each option has its own try, so one failure
        /// doesn't stop the rest. On failure, the socket's actual value is read back into the
        /// field, so later getters report what the socket uses.
        /// </summary>
        protected virtual void ApplySocketOptions()
        {
            try
            {
                // Sizes of 2048 or less, including the default 0, are skipped and the system
                // default stays in place.
                if (inBufferSize > 2048)
                {
                    UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, inBufferSize);

                }
            }
            catch
            {
                try
                {
                    inBufferSize = (int)UdpSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
                }
                catch
                {
                }
            }
            try
            {
                if (outBufferSize > 2048)
                {
                    UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, outBufferSize);

                }
            }
            catch
            {
                try
                {
                    outBufferSize = (int)UdpSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
                }
                catch
                {
                }
            }
            try
            {
                if (dontRoute)
                {
                    UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, dontRoute);

                }
            }
            catch
            {
                try
                {
                    dontRoute = (bool)UdpSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute);
                }
                catch
                {
                }
            }
            try
            {
                UdpSocket.SetSocketOption((UdpSocket.AddressFamily == AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, TypeOfService);

            }
            catch
            {
                try
                {
                    TypeOfService = (int)UdpSocket.GetSocketOption(UseIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService);
                }
                catch
                {
                }
            }
            // When reached from OpenSocket, active is still false, so SetTimeToLive only re-clamps
            // the cached value and doesn't touch the socket.
            try
            {
                SetTimeToLive(TimeToLive);
            }
            catch
            {
                TimeToLive = GetTimeToLive();
            }
            // Broadcast is turned on exactly when ResetState() reports RemoteAddress as
            // IPAddress.Broadcast, and off otherwise. The option is written only when it differs
            // from the socket's current value.
            object value = UdpSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast);

            if (((int)value != 0) != ResetState())
            {
                UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, ResetState() ? 1 : 0);
            }
        }

        /// <summary>
        /// Hook for subclasses. Returning true makes OpenSocket bind an IPv6 socket that has no
        /// explicit local address to FindLinkLocalAddress() instead of IPv6Any.
        /// </summary>
        protected virtual bool ShouldBindLinkLocal()
        {
            return false;
        }

        /// <summary>
        /// With a non-zero scope id on RemoteAddress, returns the first enumerated address with the
        /// same scope id. Otherwise it returns the first address whose text starts with "f", isn't
        /// "::1" or "::1%..." and doesn't start with "fe80::5efe"; for example, "fe80::1%3"
        /// qualifies. Throws 118 when nothing matches.
        /// </summary>
        protected IPAddress FindLinkLocalAddress()
        {
            long scopeId = (RemoteAddress == null) ? 0 : RemoteAddress.ScopeId;

            DeviceList ma = DeviceEnumerator.GetAddresses(true);

            if (scopeId > 0L)
            {
                for (int i = 0; i < ma.Count; i++)
                {
                    IPAddress iPAddress = (IPAddress)ma[i];

                    if (scopeId == iPAddress.ScopeId)
                    {
                        return iPAddress;
                    }
                }
            }
            else
            {
                for (int i = 0; i < ma.Count; i++)
                {
                    IPAddress iPAddress2 = (IPAddress)ma[i];

                    string text = iPAddress2.ToString();

                    if (text.StartsWith("f") && !text.EndsWith("::1") && text.IndexOf("::1%") <= -1 && !text.StartsWith("fe80::5efe"))
                    {
                        return iPAddress2;
                    }
                }
            }

            var ex = "Could not find a valid IPv6 link local address.";

            throw new CodedException(LinkLocalAddressErrorCode, ex);
        }

        protected virtual bool IsScopeRequired()
        {
            return true;
        }

        protected bool ResetState()
        {
            return RemoteAddress == IPAddress.Broadcast;
        }

        /// <summary>
        /// Builds RemoteEndPoint lazily. SetRemoteHost and SetRemotePort null it, so the next send
        /// or connect picks up the new target. Throws 102 when there is no address and 116 when the
        /// port is 0.
        /// </summary>
        protected virtual void EnsureRemoteEndPoint()
        {
            if (RemoteEndPoint == null)
            {
                if (RemoteAddress == null)
                {
                    var ex = "The RemoteHost address is invalid.";

                    throw new CodedException(102, ex);
                }

                if (remotePort == 0)
                {
                    var ex = "RemotePort can't be zero. Please specify a valid service port number.";

                    throw new CodedException(116, ex);
                }

                RemoteEndPoint = new IPEndPoint(RemoteAddress, remotePort);
            }
        }

        /// <summary>
        /// Returns an empty string for IPv6, so OpenSocket's SetLocalHost call leaves LocalAddress
        /// null and later falls back to IPv6Any or a link-local address. For IPv4 it returns the
        /// machine's DNS host name, which SetLocalHost then resolves.
        /// </summary>
        protected virtual string GetLocalHostName()
        {
            return (UseIPv6 ? "" : Dns.GetHostName());
        }

        /// <summary>
        /// Example: with the default Unknown (-1) and UseIPv6 true, the result is InterNetworkV6.
        /// After writing 2 to the AddressFamily property, the result is InterNetwork whatever
        /// UseIPv6 says.
        /// </summary>
        protected virtual AddressFamily GetContentKeyAlias()
        {
            if (addressFamily >= 0)
            {
                return addressFamily;
            }

            return (UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
        }

        protected virtual SocketType GetSocketType()
        {
            return SocketType.Dgram;
        }

        protected virtual ProtocolType GetProtocolType()
        {
            return ProtocolType.Udp;
        }

        /// <summary>
        /// A null UdpSocket means a socket is created and bound; a socket supplied by AttachSocket
        /// is adopted as it is. Both paths then set non-blocking mode, allocate the receive buffer,
        /// arm the first receive and mark the socket writable, in that order.
        /// </summary>
        protected virtual void OpenSocket()
        {
            try
            {
                if (UdpSocket == null)
                {
                    UdpSocket = new Socket(GetContentKeyAlias(), GetSocketType(), GetProtocolType());
                    // ReuseAddress and DontFragment are set before Bind, and only on sockets this
                    // method creates.
                    if (shareLocalPort)
                    {
                        UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                    }

                    if (dontFragment)
                    {
                        UdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DontFragment, 1);
                    }

                    if (LocalAddress == null && localHost.Length == 0)
                    {
                        if (remoteHost.Equals("127.0.0.1") || remoteHost.Equals("localhost"))
                        {
                            SetLocalHost("127.0.0.1");
                        }
                        else if ((!UseIPv6) || (!remoteHost.Equals("::1") && !remoteHost.Equals("0:0:0:0:0:0:0:1")))
                        {
                            // For IPv4 this resolves the machine name, so the socket binds to one
                            // resolved address of the machine rather than to IPAddress.Any.
                            SetLocalHost(GetLocalHostName());
                        }
                        else
                        {
                            SetLocalHost("::1");
                        }
                    }

                    if (LocalAddress == null)
                    {
                        if (UseIPv6)
                        {
                            if (ShouldBindLinkLocal())
                            {
                                LocalAddress = FindLinkLocalAddress();
                            }
                            else
                            {
                                LocalAddress = IPAddress.IPv6Any;
                            }
                        }
                        else
                        {
                            LocalAddress = IPAddress.Any;
                        }
                    }

                    // A localPort of 0 lets the system assign an ephemeral port at Bind.
                    LocalEndPoint = new IPEndPoint(LocalAddress, localPort);
                    UdpSocket.Bind(LocalEndPoint);
                    ApplySocketOptions();
                    // Connecting fixes the peer at open time. EnsureRemoteEndPoint throws 102 or
                    // 116 here if the remote host or port is missing.
                    if (connectAfterBind)
                    {
                        EnsureRemoteEndPoint();
                        UdpSocket.Connect(RemoteEndPoint);
                    }
                }
                else
                {
                    // An adopted socket keeps whatever binding and connection it already has; its
                    // endpoints are only copied.
                    LocalEndPoint = UdpSocket.LocalEndPoint;
                    RemoteEndPoint = UdpSocket.RemoteEndPoint;
                }

                // Non-blocking mode is why SendTo can fail with the would-block code that
                // SendDatagram handles.
                UdpSocket.Blocking = false;
                ReceiveEndPoint = null;
                // The buffer is reallocated on every open, which is how a MaxPacketSize set while
                // inactive takes effect.
                receiveBuffer = new byte[maxPacketSize];
                BeginReceive();
                writable = true;
            }
            catch (Exception ex)
            {
                // Any failure, including one from Bind or Connect, closes the half-built socket
                // and rethrows it wrapped. Active stays false because SetControlActive hasn't
                // assigned it yet.
                CloseSocket();
                throw new CodedException(ex);
            }
        }

        /// <summary>
        /// Shutdown and Close each swallow their own errors, so closing an unconnected or already
        /// closed socket still clears the state.
        /// </summary>
        protected virtual void CloseSocket()
        {
            if (UdpSocket != null)
            {
                try
                {
                    UdpSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                try
                {
                    UdpSocket.Close();
                }
                catch
                {
                }
            }
            // Nulling UdpSocket stops both the receive loop and the write poller, because each
            // compares its socket with this field.
            UdpSocket = null;
            writable = false;
        }

        internal void SetConnectAfterBind(bool value)
        {
            lock (base.a)
            {
                if (active)
                {
                    throw new CodedException(117, "Cannot change the property while control is Active.");
                }

                connectAfterBind = value;
            }
        }

        internal bool IsConnectAfterBind()
        {
            return connectAfterBind;
        }

        /// <summary>
        /// There is no range check; the value becomes the receive buffer length at the next
        /// OpenSocket.
        /// </summary>
        internal void SetMaxPacketSize(int value)
        {
            lock (base.a)
            {
                if (active)
                {
                    throw new CodedException(112, "Cannot change the MaxPacketSize while control is Active.");
                }

                maxPacketSize = value;
            }
        }

        internal int GetMaxPacketSize()
        {
            return maxPacketSize;
        }

        /// <summary>
        /// Null data or a zero count returns without a check. Otherwise the send requires writable,
        /// then active, and sends to the lazily built RemoteEndPoint even when the socket is
        /// connected. Runs under base.a.
        /// </summary>
        internal virtual void SendDatagram(byte[] data, int offset, int count)
        {
            if (data == null || count == 0)
            {
                return;
            }

            lock (base.a)
            {
                if (!writable)
                {
                    throw new CodedException(WouldBlockErrorCode, "Operation would block.");
                }

                if (!active)
                {
                    throw new CodedException(109, "Control must be Active for this operation.");
                }

                try
                {
                    writable = false;
                    EnsureRemoteEndPoint();
                    UdpSocket.SendTo(data, offset, count, SocketFlags.None, RemoteEndPoint);

                    OnActivity(count);
                    writable = true;
                }
                catch (Exception e2)
                {
                    // The would-block code is 10035. In that case writable stays false, a
                    // background task polls until the socket can write, and the caller gets 135
                    // and can retry after OnWritable. Other failures restore writable before
                    // rethrowing.
                    if (e2 is SocketException && CodedException.GetErrorCode(e2) == 10035)
                    {
                        Task.Run((Action)WaitUntilWritable);

                        throw new CodedException(WouldBlockErrorCode, "Operation would block.");
                    }

                    writable = true;

                    throw new CodedException(e2);
                }
            }
        }

        /// <summary>
        /// Runs on a Task.Run thread. It polls without the lock in 10 ms steps (Poll takes
        /// microseconds), calling UpdateConnections(1) after each poll, until the socket is
        /// writable or has been replaced. Then, only if the socket is still current, it calls
        /// OnWritable under the lock and pulses waiters on base.a.
        /// </summary>
        private void PollUntilWritable(object socket)
        {
            if (UdpSocket == null || socket != UdpSocket)
            {
                return;
            }

            while (!writable && socket == UdpSocket)
            {
                try
                {
                    writable = UdpSocket.Poll(10000, SelectMode.SelectWrite);

                    UpdateConnections(1);
                }
                catch (Exception)
                {
                }
            }

            lock (base.a)
            {
                if (socket != UdpSocket)
                {
                    return;
                }

                writable = true;

                try
                {
                    OnWritable();
                }
                catch
                {
                }

                Platform.PulseAll(base.a);
            }
        }

        /// <summary>
        /// Unlike SendBytes, this returns quietly for null or empty data before reaching
        /// SendDatagram.
        /// </summary>
        internal virtual void SendPayload(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            SendDatagram(data, 0, data.Length);
        }

        /// <summary>
        /// While active the socket is updated first, so a failure (code 700) leaves the cached
        /// value unchanged. While inactive, ApplySocketOptions applies the value only when it is
        /// true.
        /// </summary>
        internal void SetDontRoute(bool value)
        {
            lock (base.a)
            {
                if (active)
                {
                    try
                    {
                        UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, value);

                    }
                    catch (Exception ex)
                    {
                        string text = "Could not set DontRoute: " + CodedException.GetMessage(ex);

                        throw new CodedException(700, text);
                    }
                }

                dontRoute = value;
            }
        }

        internal bool GetDontRoute()
        {
            if (active)
            {
                try
                {
                    dontRoute = (bool)UdpSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute);

                }
                catch
                {
                }
            }

            return dontRoute;
        }

        public bool GetShareLocalPort()
        {
            return shareLocalPort;
        }

        /// <summary>
        /// Read only when OpenSocket creates a socket, where it sets ReuseAddress before Bind. A
        /// change made while active waits for the next open.
        /// </summary>
        public void SetShareLocalPort(bool value)
        {
            shareLocalPort = value;
        }

        /// <summary>
        /// While active, values above 2048 are written to the socket before being cached. Smaller
        /// values are cached only, and ApplySocketOptions skips them as well.
        /// </summary>
        internal void SetInBufferSize(int value)
        {
            lock (base.a)
            {
                if (active)
                {
                    try
                    {
                        if (value > 2048)
                        {
                            UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);

                        }
                    }
                    catch (Exception ex)
                    {
                        string text3 = "Could not set InBufferSize: " + CodedException.GetMessage(ex);

                        throw new CodedException(700, text3);
                    }
                }

                inBufferSize = value;
            }
        }

        internal int GetInBufferSize()
        {
            return inBufferSize;
        }

        internal void SetOutBufferSize(int value)
        {
            lock (base.a)
            {
                if (active)
                {
                    try
                    {
                        if (value > 2048)
                        {
                            UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);

                        }
                    }
                    catch (Exception ex)
                    {
                        string text2 = "Could not set OutBufferSize: " + CodedException.GetMessage(ex);

                        throw new CodedException(700, text2);
                    }
                }

                outBufferSize = value;
            }
        }

        internal int GetOutBufferSize()
        {
            return outBufferSize;
        }

        /// <summary>
        /// Starts the asynchronous DNS lookup and spins, calling UpdateConnections(1), until it
        /// completes. If the lookup fails, reading Result throws an AggregateException that wraps
        /// the DNS error.
        /// </summary>
        internal IPHostEntry ResolveHost(string host)
        {
            Task<IPHostEntry> task = Dns.GetHostEntryAsync(host);

            while (!task.IsCompleted)
            {
                UpdateConnections(1);
            }

            return task.Result;
        }

        /// <summary>
        /// Throws 107 while active. An empty or null host clears LocalAddress so OpenSocket chooses
        /// one. A literal is parsed directly; any other name is resolved at once.
        /// </summary>
        internal void SetLocalHost(string host)
        {
            lock (base.a)
            {
                if (active)
                {
                    throw new CodedException(107, "Cannot change the LocalHost while control is Active.");
                }

                hostChangeCount++;
                LocalAddress = null;
                LocalEndPoint = null;
                localHost = ((host != null) ? host : "");
                if (localHost.Length == 0)
                {
                    return;
                }

                if (IPAddress.TryParse(host, out LocalAddress))
                {
                    if (IpVersionMode == 2)
                    {
                        UseIPv6 = (LocalAddress.AddressFamily == AddressFamily.InterNetworkV6);
                    }
                }
                else
                {
                    BeginOperation();

                    IPHostEntry iPHostEntry = ResolveHost(host);

                    LocalAddress = iPHostEntry.AddressList[0];

                    for (int i = 0; i < iPHostEntry.AddressList.Length; i++)
                    {
                        if (iPHostEntry.AddressList[i].AddressFamily == (UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                        {
                            LocalAddress = iPHostEntry.AddressList[i];
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While active, reports the address the socket is actually bound to. Otherwise it returns
        /// GetLocalHostName(), not the stored localHost text.
        /// </summary>
        internal string GetLocalHost()
        {
            lock (base.a)
            {
                if (active && UdpSocket != null)
                {
                    return ((IPEndPoint)UdpSocket.LocalEndPoint).Address.ToString();
                }

                return GetLocalHostName();
            }
        }

        /// <summary>
        /// Throws 106 while active. Clearing LocalEndPoint makes OpenSocket rebuild it with the new
        /// port.
        /// </summary>
        internal void SetLocalPort(int value)
        {
            lock (base.a)
            {
                if (active)
                {
                    throw new CodedException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
                }

                LocalEndPoint = null;
                localPort = value;
            }
        }

        /// <summary>
        /// While active, reads the bound port from the socket, which reveals the system-chosen port
        /// when localPort is 0.
        /// </summary>
        internal int GetLocalPort()
        {
            lock (base.a)
            {
                if (active)
                {
                    return ((IPEndPoint)UdpSocket.LocalEndPoint).Port;
                }
                return localPort;
            }
        }

        /// <summary>
        /// Only a connected, active control refuses the change. Otherwise the new target is used by
        /// the next send through EnsureRemoteEndPoint. An empty host leaves RemoteAddress null, so
        /// a later send throws 102.
        /// </summary>
        public virtual void SetRemoteHost(string host)
        {
            lock (base.a)
            {
                if (active && connectAfterBind)
                {
                    throw new CodedException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
                }

                hostChangeCount++;

                RemoteAddress = null;
                RemoteEndPoint = null;
                remoteHost = ((host != null) ? host : "");

                if (remoteHost.Length == 0)
                {
                    return;
                }

                // Broadcast is switched off on any existing socket first, so only the broadcast
                // branch below turns it back on.
                if (UdpSocket != null)
                {
                    if ((int)UdpSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 0)
                    {
                        UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 0);
                    }
                }

                // Only this exact text selects broadcast mode. ResetState depends on the
                // IPAddress.Broadcast instance stored here.
                if (host.Equals("255.255.255.255"))
                {
                    RemoteAddress = IPAddress.Broadcast;

                    if (UdpSocket != null)
                    {
                        if ((int)UdpSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 1)
                        {
                            UdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                        }
                    }

                    return;
                }

                if (IPAddress.TryParse(remoteHost, out RemoteAddress))
                {
                    // In mode 2 a literal switches UseIPv6 to its family and drops a LocalAddress
                    // of the other family, so OpenSocket chooses a matching local address.
                    if (IpVersionMode == 2)
                    {
                        UseIPv6 = (RemoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
                        if (LocalAddress != null && LocalAddress.AddressFamily != RemoteAddress.AddressFamily)
                        {
                            LocalAddress = null;
                        }
                    }
                }
                else
                {
                    o = null;

                    IPHostEntry iPHostEntry = ResolveHost(host);

                    // RemoteAddress was nulled at the top, so it stays null if no resolved address
                    // has the wanted family, and the check below throws 102. There is no fallback
                    // to the first address as in SetLocalHost.
                    for (int i = 0; i < iPHostEntry.AddressList.Length; i++)
                    {
                        if (iPHostEntry.AddressList[i].AddressFamily == (UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                        {
                            RemoteAddress = iPHostEntry.AddressList[i];

                            break;
                        }
                    }

                    if (RemoteAddress == null)
                    {
                        var str = (UseIPv6 ? "IPv6 address" : "Address") + " not found for specified host.";

                        throw new CodedException(102, str);
                    }
                }
            }
        }

        internal string GetRemoteHostName()
        {
            return remoteHost;
        }

        /// <summary>
        /// Before the first receive is armed this returns the configured host text. Once
        /// BeginReceive has run, it returns the address held in ReceiveEndPoint instead.
        /// </summary>
        public string GetRemoteHost()
        {
            if (ReceiveEndPoint == null)
            {
                return remoteHost;
            }

            return ((IPEndPoint)ReceiveEndPoint).Address.ToString();
        }

        /// <summary>
        /// Refused only while active and connected. Nulling RemoteEndPoint makes the next send
        /// rebuild it with the new port.
        /// </summary>
        internal void SetRemotePort(int value)
        {
            lock (base.a)
            {
                if (active && connectAfterBind)
                {
                    throw new CodedException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
                }

                RemoteEndPoint = null;
                remotePort = value;
            }
        }

        internal int GetRemotePort()
        {
            return remotePort;
        }

        /// <summary>
        /// The pulse wakes an OnReceiveCompleted that is waiting in its loop for receiving to be
        /// re-enabled.
        /// </summary>
        public virtual void SetReceiveEnabled(bool value)
        {
            lock (base.a)
            {
                receiveEnabled = value;

                Platform.PulseAll(base.a);
            }
        }

        public virtual bool IsReceiveEnabled()
        {
            return receiveEnabled;
        }

        /// <summary>
        /// Arms one asynchronous receive; the loop runs at most once. The current socket is stored
        /// as UserToken so a completion from an older socket is ignored. When the call completes
        /// synchronously (returns false), the handler runs directly. A failure goes to RaiseError,
        /// and no receive is armed.
        /// </summary>
        internal void BeginReceive()
        {
            bool flag = false;
            while (UdpSocket != null && !flag)
            {
                try
                {
                    if (UseIPv6)
                    {
                        ReceiveEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
                    }
                    else
                    {
                        ReceiveEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    }

                    SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();

                    socketAsyncEventArgs.SetBuffer(receiveBuffer, 0, maxPacketSize);

                    socketAsyncEventArgs.SocketFlags = SocketFlags.None;

                    socketAsyncEventArgs.Completed += OnReceiveCompleted;

                    socketAsyncEventArgs.UserToken = UdpSocket;

                    socketAsyncEventArgs.RemoteEndPoint = ReceiveEndPoint;
                    if (capturePacketInfo)
                    {
                        if (!UdpSocket.ReceiveMessageFromAsync(socketAsyncEventArgs))
                        {
                            OnReceiveCompleted(UdpSocket, socketAsyncEventArgs);
                        }
                    }
                    else if (!UdpSocket.ReceiveFromAsync(socketAsyncEventArgs))
                    {
                        OnReceiveCompleted(UdpSocket, socketAsyncEventArgs);
                    }

                    flag = true;
                }
                catch (Exception e2)
                {
                    CodedException ex = new CodedException(e2);

                    RaiseError(ex.GetCode(), ex.GetText());
                    break;
                }
            }
        }

        /// <summary>
        /// Runs under base.a. It ignores completions whose token is not the current socket, reports
        /// socket errors, copies and delivers the datagram, then re-arms BeginReceive unless the
        /// socket changed during delivery.
        /// </summary>
        private void OnReceiveCompleted(object socket, SocketAsyncEventArgs args)
        {
            lock (base.a)
            {
                if (args.UserToken != UdpSocket)
                {
                    return;
                }

                SocketException ex = null;

                if (args.SocketError != SocketError.Success)
                {
                    ex = new SocketException((int)args.SocketError);
                    if (ex != null)
                    {
                        int num = CodedException.GetErrorCode(ex);

                        // Codes 10035 and 10038 are passed over silently, and 10054 and all others
                        // go to ReportError. Processing of the buffer continues after the report.
                        switch (num)
                        {
                            case 10035:
                            case 10038:
                                break;

                            case 10054:
                                ReportError(num, "Destination unreachable (service unavailable?).");
                                break;

                            default:
                                ReportError(num, "Winsock error in recv()");
                                break;
                        }
                    }
                }

                try
                {
                    if (capturePacketInfo)
                    {
                        // Packet info is available only for ReceiveMessageFromAsync, which
                        // BeginReceive uses exactly when capturePacketInfo is set.
                        destinationAddress = args.ReceiveMessageFromPacketInfo.Address;
                    }

                    int bytesTransferred = args.BytesTransferred;

                    byte[] buffer = args.Buffer;

                    // Copying gives the handler its own array, because receiveBuffer is reused by
                    // the next receive.
                    byte[] array = new byte[bytesTransferred];

                    Array.Copy(buffer, array, bytesTransferred);

                    // While receiving is disabled, the datagram is held and the thread waits on
                    // base.a in 100 ms steps. It gives up, without re-arming, if the socket is
                    // replaced meanwhile.
                    while (!receiveEnabled)
                    {
                        Platform.WaitFor(base.a, 100);

                        if (socket != UdpSocket)
                        {
                            return;
                        }
                    }

                    OnActivity(bytesTransferred);

                    var iPEndPoint = (IPEndPoint)args.RemoteEndPoint;

                    string address = iPEndPoint.Address.ToString();

                    int port = iPEndPoint.Port;

                    // The hook runs with base.a held, so it blocks sends and property changes that
                    // take the same lock until it returns.
                    OnDataReceived(array, address, port);

                    if (socket != UdpSocket)
                    {
                        return;
                    }
                }
                catch (Exception ex2)
                {
                    y(new CodedException(ex2, "DatagramSocket error in HandleReceive()"));
                }

                // Re-arming here keeps exactly one receive outstanding per socket.
                BeginReceive();
            }
        }

        /// <summary>
        /// The RaiseError override in this class has an empty body, so reports have an effect only
        /// where a subclass overrides RaiseError or this method.
        /// </summary>
        public virtual void ReportError(int code, string message)
        {
            RaiseError(code, message);
        }

        /// <summary>
        /// Called once per datagram with a private copy of its bytes and the sender's address and
        /// port.
        /// </summary>
        public virtual void OnDataReceived(byte[] data, string host, int port)
        {
        }

        /// <summary>
        /// Called by PollUntilWritable after a would-block send, once the socket can accept data
        /// again; exceptions it throws are swallowed.
        /// </summary>
        public virtual void OnWritable()
        {
        }

        public override void RaiseError(int code, string message)
        {
        }

        /// <summary>
        /// Reads UdpSocket when the task actually runs. If the socket has changed or been nulled by
        /// then, PollUntilWritable returns at once.
        /// </summary>
        private void WaitUntilWritable()
        {
            PollUntilWritable(UdpSocket);
        }
    }
}
