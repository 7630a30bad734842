/*
 * Two SmpTransport variants that differ in how Send delivers bytes: the plain one writes them
 * directly to the inherited PacketBuffer, while the TLS one passes them to a TLS handler and
 * registers an adapter wrapping that same PacketBuffer as the handler's decrypt receiver.
 */
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS;

namespace DataAccess {
    sealed class PlainSmpTransport : SmpTransport {
        public PlainSmpTransport(SmpSessionTable a, IDaemonLogger b) : base(a, b) {}
        public override void Send(byte[] a, int b, int c) {
            PacketBuffer.Write(a, b, c);
        }
    }
    sealed partial class TlsSmpTransport : SmpTransport {
        private ISrvTlsHandler tlsHandler;
        public TlsSmpTransport(SmpSessionTable a, IDaemonLogger b, ISrvTlsHandler c) : base(a, b) {
            this.tlsHandler = c;
            // Done in the constructor, so the receiver is set before any Send call on this
            // transport.
            this.tlsHandler.SetDecryptReceiver(new DecryptReceiverAdapter(PacketBuffer));
        }
        public override void Send(byte[] a, int b, int c) {
            // Nothing is written to PacketBuffer here; the bytes go only to the TLS handler.
            tlsHandler.SetEncryptData(a, b, c);
        }

    }
}
