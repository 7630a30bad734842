/*
 * Adapts a SocketSession to SessionBase: the base gets the socket's GetText2 and cursor values,
 * Close disconnects the socket, and GetConnected reports whether it is open.
 */
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class ProxySession : SessionBase
    {
        private readonly SocketSession session;

        public ProxySession(SocketSession session) : base(null, session.GetText2(), session.GetCursor())
        {
            this.session = session;
        }

        public override void Close()
        {
            session.Disconnect();
        }

        public override bool GetConnected()
        {
            return session.IsOpen();
        }
    }
}
