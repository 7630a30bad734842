/*
 * Frames outgoing messages with a two-byte big-endian length prefix and reassembles the matching
 * response from the connection's data events. SendFramed resets the shared counters, so it must
 * run before the reply arrives for parsing to start at a new prefix. FireDataIn reads the prefix
 * across chunks, forwards each remaining payload chunk to the owning session, and flushes the
 * connection once the announced length has arrived. Errors go to the owner, and the other events
 * are ignored.
 */
namespace DataAccess {
    using nsoftware.core;

    internal sealed class ChannelEventSink : nsoftware.core.IIpportEvents, nsoftware.core.ISSLEvents
    {
        private DnsSession owner;

        // Length of the response that is still expected.
        private int remaining;
        // Number of length-prefix bytes read so far.
        private int headerBytesRead;
        private ProtocolSession2 connection;

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered ahead of any
        /// instance.
        /// </summary>
        static ChannelEventSink()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ChannelEventSink(DnsSession owner, ProtocolSession2 connection) : base()
        {
            this.owner = owner;
            this.connection = connection;
            remaining = 0;
            headerBytesRead = 0;
        }

        public void SendFramed(byte[] message)
        {
            this.remaining = 0;
            headerBytesRead = 0;
            var buffer = new ByteBuffer7();
            // High byte first, so a 300-byte message gives 0x01 then 0x2C.
            buffer.WriteByte(((byte)(message.Length >> 8 & 0xff)));
            buffer.WriteByte(((byte)(message.Length & 0xff)));
            buffer.WriteBuffer(message);
            this.connection.WriteBytes3(buffer.ToArray());
        }

        public void FireConnected (int statusCode, string description)
        {
        }
        public void FireConnectionStatus (string connectionEvent, int statusCode, string description)
        {
        }
        public void FireSSLStatus (string message)
        {
        }
        public void FireSSLServerAuthentication (byte[] CertEncoded, string CertSubject, string CertIssuer, string Status, bool[] Accept)
        {
        }
        public void FireDataIn (byte[] data, bool eol)
        {
            int offset;
            byte[] payload;
            bool done;

            offset = 0;
            // Read the two-byte big-endian length prefix.
            while (this.headerBytesRead < 2 && offset < data.Length)
            {
                this.headerBytesRead++;
                // The first prefix byte is shifted left by 8 and the second by 0, so bytes 0x01
                // and 0x2C give 300.
                this.remaining |= (0xff & data[offset]) << 8 * (2 - this.headerBytesRead);
                offset++;
            }

            // A chunk that ends inside the prefix or exactly at its end forwards nothing.
            if (this.headerBytesRead != 2 || offset >= data.Length)
            {
                return;
            }

            if (offset > 0)
            {
                payload = new byte[(data.Length - offset)];
                NetworkUtilities.CopyBytes(data, offset, payload, 0, payload.Length);
                data = payload;
            }

            this.owner.OnDataIn(data, this.connection.GetStoredPath(), this.connection.GetCount());

            // Remaining can go negative if a chunk carries more than announced, and any value at
            // or below zero counts as complete.
            this.remaining -= data.Length;
            done = (this.remaining <= 0);

            if (done)
            {
                try
                {
                    // An AppException from the flush is swallowed so it never reaches the caller
                    // raising this event.
                    this.connection.FlushResults(false, false);
                } catch (AppException)
                {
                }
            }
        }
        public void FireDisconnected (int statusCode, string description)
        {
        }
        public void FireError (int errorCode, string description)
        {
            this.owner.FireError(errorCode, description);
        }
        public void FireReadyToSend ()
        {
        }

    }

}
