/*
 * Runs the server side of a TLS session carried inside TDS packets. The constructor sets up the
 * filter as a server, using the daemon's certificate, protocols and cipher suites, without client
 * authentication. SetEncryptData advances the handshake state on each call and feeds bytes to the
 * filter. During handshake steps 1 and 2, FireSSLDataOut collects the filter's output in
 * outputBuffer, and it is sent as one PRELOGIN packet. After that, output goes straight to the
 * writer. Decrypted data is passed on to the receiver given to SetDecryptReceiver, and errors are
 * passed to the TDS session.
 */
using System.Text;
using nsoftware.IPWorks;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class TlsServerSession : IESSLFilterEvents, ISrvTlsHandler
	{
		// TDS packet type used to carry the TLS handshake (PRELOGIN).
		private const short PreLoginPacketType = 18;

		public TlsServerSession(TdsSession gw, StateHolder2 opts, ISocketWriter writer, AbstractDaemon sos)
		{
			this.filter = new ColumnAliasRewriter2.FilterHolder();
			this.outputBuffer = new TruncatingStream();
			ESSLFilter sslfilter = new ESSLFilter(this, this);
			this.filter.sslFilter = sslfilter;
			this.filter.sslFilter.SetIsClient(false);
			Certificate sslCert = sos.GetSSLCert() as Certificate;
			// The certificate is optional; without one, the filter keeps its own default.
			if (sslCert != null)
			{
				this.filter.sslFilter.SetSSLCert(sslCert.GetStoreType(), sslCert.GetStoreBytes(), sslCert.GetPassword(), sslCert.GetSubjectName());
			}
			if (AbstractDaemon.IsEnabled3)
			{
				this.filter.sslFilter.Config(ECertMgr.Ⴍ(4, 2, 675244355));
			}
			this.filter.sslFilter.SetSSLEnabledProtocols(sos.ThrowPending());
			this.filter.sslFilter.SetSSLEnabledCipherSuites(sos.OpenFile());
			this.filter.sslFilter.SetSSLAuthenticateClients(false);
			this.stateHolder = opts;
			this.session = gw;
			this.filter.writer = writer;
			this.daemon = sos;
		}

		public void StartSSL()
		{
			this.filter.sslFilter.StartSSL();
		}

		public void SetPlainData(byte[] data, int data_offset, int data_size)
		{
			// Plaintext is encrypted by the filter, and the ciphertext comes back through
			// FireSSLDataOut.
			this.filter.sslFilter.SendData(data, data_offset, data_size, 1);
		}

		public void SetEncryptData(byte[] data, int data_offset, int data_size)
		{
			// The state is advanced before the bytes are fed in. The first call moves
			// HandshakeStart to Step1, the second moves Step1 to Step2, the third moves Step2 to
			// Connected, and later calls leave it unchanged.
			if (StateKind.HandshakeStart == this.stateHolder.GetState())
			{
				this.stateHolder.SetState(StateKind.HandshakeStep1);
			}
			else if (StateKind.HandshakeStep1 == this.stateHolder.GetState())
			{
				this.stateHolder.SetState(StateKind.HandshakeStep2);
			}
			else if (StateKind.HandshakeStep2 == this.stateHolder.GetState())
			{
				this.stateHolder.SetState(StateKind.Connected);
			}
			this.filter.sslFilter.SSLDataIn(data, data_offset, data_size);
			// On calls that leave the state at Step1 or Step2, everything the filter wrote during
			// SSLDataIn is wrapped into a single PRELOGIN packet, with a size of 4096 and the
			// session's id.
			if (StateKind.HandshakeStep1 == this.stateHolder.GetState() || StateKind.HandshakeStep2 == this.stateHolder.GetState())
			{
				object ssstream = this.outputBuffer.ToByteArray();
				RawPayloadResponse blb = new RawPayloadResponse(4096, PreLoginPacketType, this.session.GetException().SessionId, this.filter.writer, ssstream as byte[]);
				try
				{
					blb.SendPacket();
				}
				finally
				{
					// Clearing the buffer in finally keeps a failed send from being resent
					// together with the next step's output.
					this.outputBuffer.ResetContent();
				}
			}
		}

		public void SetDecryptReceiver(ITlsDecryptReceiver rcvr)
		{
			this.decryptReceiver = rcvr;
		}

		public void FireDataIn(byte[] data, int data_offset, int data_size)
		{
			// SetDecryptReceiver must have been called before the filter delivers any decrypted
			// data.
			this.decryptReceiver.Write(data, data_offset, data_size);
		}

		public void FireError(int ErrorCode, string Description)
		{
			this.session.OnError(ErrorCode, Description);
		}

		public void FireSSLClientAuthentication(byte[] CertEncoded, string CertSubject, string CertIssuer, string Status, bool[] Accept)
		{
		}

		public void FireSSLConnected()
		{
		}

		public void FireSSLDataOut(byte[] data, int data_offset, int data_size)
		{
			// The buffering decision follows the state that SetEncryptData set before calling
			// SSLDataIn.
			if (StateKind.HandshakeStep1 == this.stateHolder.GetState() || StateKind.HandshakeStep2 == this.stateHolder.GetState())
			{
				this.outputBuffer.Write(data, data_offset, data_size);
			}
			else
			{
				this.filter.writer.Write(data, data_offset, data_size);
			}
		}

		public void FireSSLDisconnected()
		{
		}

		public void FireSSLServerAuthentication(byte[] CertEncoded, string CertSubject, string CertIssuer, string Status, bool[] Accept)
		{
		}

		public void FireSSLStatus(string Message)
		{
			// The cast throws InvalidCastException if the session is not a SocketSession.
			this.daemon.ForwardMessage(((SocketSession)this.session).UpdateTimeout(), Message);
		}

		static TlsServerSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private readonly TruncatingStream outputBuffer;

		private readonly AbstractDaemon daemon;

		private ColumnAliasRewriter2.FilterHolder filter;

		private StateHolder2 stateHolder;

		private TdsSession session;

		private ITlsDecryptReceiver decryptReceiver;

		internal sealed class SessionState
		{
			internal string Text;

			internal byte[] Data;

			internal Encoding Encoding;
		}
	}
}
