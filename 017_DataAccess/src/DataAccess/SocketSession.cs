using System;
using System.Net.Sockets;

namespace DataAccess
{
	internal class SocketSession : BufferedDataStream, System.ICloneable
	{
		private int expectedHandshake;

		protected internal bool AuthenticateClients;

		protected internal string RemoteAddress;

		private nsoftware.IPWorks.EWhois.SocketSessionContext context;

		internal ClientSession2 Sink;

		internal IDaemonHost Reader;

		internal SmpSessionTable Dispatcher;

		internal StateHolder2 Handler;

		internal MelmeTro.core.SmpWriter Writer2;

		static SocketSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal SocketSession(SecureSession owner, Socket socket, object state, string remoteAddress) : base(null, socket, state)
		{
			this.context = new nsoftware.IPWorks.EWhois.SocketSessionContext();
			context.Listener = null;
			this.expectedHandshake = 0;
			this.AuthenticateClients = false;
			this.RemoteAddress = null;
			context.Pending = DeferredResult.EmptyBytes;
			// The owner receives every forwarded event tagged with RemoteAddress, so it must be
			// set before any read begins.
			context.Listener = owner;
			this.RemoteAddress = remoteAddress;
		}

		public override void SetSSLAuthenticateClients(bool value)
		{
			AuthenticateClients = value;
		}

		public override bool IsCertValid()
		{
			// Certificate validity here only mirrors the client-authentication setting; no
			// certificate is inspected.
			bool result = AuthenticateClients;
			return result;
		}

		public virtual void BindStream(MelmeTro.core.j2cs.CoreStream stream)
		{
			BeginRead(stream);
		}

		public  string UpdateTimeout()
		{
			return RemoteAddress;
		}

		public override void OnClosing()
		{
			// Arms the handshake skip (value 16) only while the state is active; otherwise the
			// next block is always forwarded.
			expectedHandshake = IsStateActive()?16:0;
		}

		public override void StoreValue(int code, string text)
		{
			context.Listener.UpdateSession(RemoteAddress, code, text);
		}

		public override void OnReadyToSend()
		{
			context.Listener.HandleKey(RemoteAddress);
		}

		public override void WriteBlock(byte[] data, bool udp)
		{
			// A pending handshake is skipped only for a record starting 20, 0, 0, 12; any other
			// block clears the flag and is forwarded, so at most one block is ever discarded. The
			// four-byte check assumes data holds at least four bytes when the flag is set.
			if (expectedHandshake > 0 && data[0] == 20 && data[1] == 0 && data[2] == 0 && data[3] == 12)
			{
				expectedHandshake = 0;
			}
			else
			{
				expectedHandshake = 0;
				context.Listener.HandleData(RemoteAddress, data, udp);
			}
		}

		public override void WriteSection(int code, string text)
		{
			context.Listener.RegisterSession(RemoteAddress, code, text);
		}

		public override void OnError(int code, string text)
		{
			context.Listener.HandleRequest(RemoteAddress, code, text);
		}

		public override void SendMessage(byte[] data, string first, string second, string third, bool[] flags)
		{
			context.Listener.ForwardAuthenticate(RemoteAddress, data, first, second, third, flags);
		}

		public override void SendName(string name)
		{
			context.Listener.ForwardMessage(RemoteAddress, name);
		}

		public object Clone()
		{
			// Sessions wrap a live socket and cannot be copied, so cloning always throws.
			throw new ProtocolException(702, ResponseParser.DecodeStringAlternate(0, 333547282, 'º'));
		}
	}
}
