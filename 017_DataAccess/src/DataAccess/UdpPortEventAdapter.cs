/*
 * Forwards UDP socket callbacks to an events object supplied at construction, provided that object
 * implements IUdpportEvents. Data-in and ready-to-send notifications are held back while
 * PendingError is set, but errors are forwarded whenever a sink exists. Opening and closing the
 * socket also pass its state through SocketRelay when there is an error code or pending bytes.
 * ReadValue answers one configuration key itself and passes every other key to the base class.
 */
namespace DataAccess
{
    internal class UdpPortEventAdapter : SocketChannel2
    {
        internal string Host2;
        internal int LocalPort;
        internal nsoftware.core.IMxEvents EventSink;
        internal ByteBuffer6 SendBuffer;
        internal ByteBuffer6 ReceiveBuffer;
        internal bool IsBound;
        internal int Timeout;
        internal int BufferSize2;
        internal ByteBuffer6 RemoteAddress;
        internal ByteBuffer6 LocalAddress;
        internal ByteBuffer6 Options3;
        internal int Flags3;
        internal bool IsOpen2;
        internal bool IsConnected6;
        internal ByteBuffer6 Certificate;
        internal ByteBuffer6 Proxy;
        internal ByteBuffer6 Tag3;
        internal int MaxPacketSize;
        /// <summary>
        /// Stays null unless the constructor received an IUdpportEvents, so each callback below
        /// checks it before firing.
        /// </summary>
        private FormulaColumnRewriter5.EventHolder eventHolder = new FormulaColumnRewriter5.EventHolder();

        static UdpPortEventAdapter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal UdpPortEventAdapter(object events, object owner) : base(owner)
        {
            // Any other object type is ignored without error, which turns every event callback
            // into a no-op.
            if (events is nsoftware.core.IUdpportEvents)
            {
                eventHolder.Events = (nsoftware.core.IUdpportEvents)events;
            }
        }

        protected override string GetIPVersionName()
        {
            return ResponseParser.DecodeStringAlternate(8, 333513050, 'x');
        }

        protected override void OpenSocket()
        {
            base.OpenSocket();
            // Relaying is skipped only when there is no error code and no pending bytes.
            bool idle = errorCode == 0 && bytesPending == 0;
            if (!idle)
            {
                SocketRelay.RelayData(null, socket, ref handle, errorCode, ref pendingRequests, bytesPending);
            }
        }

        protected override void CloseSocket()
        {
            bool idle = errorCode == 0 && bytesPending == 0;
            if (!idle)
            {
                // This relays before base.CloseSocket, while OpenSocket relays after
                // base.OpenSocket. The socket argument sits in the opposite position in each call.
                SocketRelay.RelayData(socket, null, ref handle, errorCode, ref pendingRequests, bytesPending);
            }
            base.CloseSocket();
        }

        protected internal override string ReadValue(QueryParser parser)
        {
            // Keys that do not match are left to the base implementation.
            if (!parser.ContainsValue(ResponseParser.DecodeStringAlternate(8, 333557863, '\u0083')))
            {
                return base.ReadValue(parser);
            }
            // With no separator the call is a read and returns the IsConnected5 state as text.
            // Otherwise the tokens are validated and stored through SetConnected3.
            if (parser.HasNoSeparator())
            {
                return SubExpressionWrapper.ToText<object>(IsConnected5(), 'Ί', 969) as string;
            }
            SetConnected3(parser.ValidateTokens());
            return ResponseParser.DecodeStringAlternate(5, 333513047, '<');
        }

        public override void OnDataIn(byte[] datagram, string sourceAddress, int sourcePort)
        {
            // Inbound datagrams are dropped while PendingError is non-null.
            if (eventHolder.Events != null && PendingError == null)
            {
                eventHolder.Events.FireDataIn(datagram, sourceAddress, sourcePort);
            }
        }

        public override void FireError(int code, string description)
        {
            // Unlike OnDataIn and OnReady, this does not check PendingError.
            if (eventHolder.Events != null)
            {
                eventHolder.Events.FireError(code, description);
            }
        }

        public override void OnReady()
        {
            if (eventHolder.Events != null && PendingError == null)
            {
                eventHolder.Events.FireReadyToSend();
            }
        }
    }
}
