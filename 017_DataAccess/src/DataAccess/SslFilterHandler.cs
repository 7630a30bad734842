using nsoftware.IPWorks;
using MelmeTro.core;
using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	/// <summary>
	/// Server-side TLS filter for one session; the phase field decides whether bytes go out plain
	/// or go through the handshake.
	/// </summary>
	internal sealed class SslFilterHandler : IESSLFilterEvents, ISrvTlsHandler
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ConnectionState2
		{
			internal ReverseTunnelClient Endpoint;

			internal TraceDaemonLogger Credentials;

			internal object Owner;

			internal SQLBrokerSSHGatewayInfo GatewayInfo;
		}

		private readonly ESSLFilter filter;

		private EvdeFen.Functions.JSON_MAX.SslFilterState sslState = new EvdeFen.Functions.JSON_MAX.SslFilterState
		{
			Phase = SslPhase.None
		};

		public SslFilterHandler(MySqlSession session, AbstractDaemon daemon)
		{
			sslState.Session = session;
			filter = new ESSLFilter(this, this);
			// Acts as the server and does not ask clients for certificates.
			filter.SetIsClient(false);
			object obj = daemon.GetSSLCert();
			// The certificate is applied only when the daemon returns a Certificate; otherwise the
			// filter gets none here.
			if (obj as Certificate != null)
			{
				filter.SetSSLCert(((Certificate)obj).GetStoreType(), (obj as Certificate).GetStoreBytes(), (obj as Certificate).GetPassword(), ((Certificate)obj).GetSubjectName());
			}
			filter.SetSSLEnabledProtocols(daemon.ThrowPending());
			filter.SetSSLEnabledCipherSuites(daemon.OpenFile());
			filter.SetSSLAuthenticateClients(false);
			if (AbstractDaemon.IsEnabled3)
			{
				filter.Config(ECertMgr.Ⴍ(15, 2, 675244355));
			}
			sslState.Daemon = (AbstractDaemon)daemon;
			sslState.Phase = SslPhase.None;
		}

		static SslFilterHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public void StartSSL()
		{
			filter.StartSSL();
			sslState.Phase = SslPhase.Started;
		}

		public void SetPlainData(byte[] data, int offset, int length)
		{
			// Outgoing plain data is sent through the filter only once the handshake is done and
			// is written straight to the session before StartSSL. During the handshake it is
			// dropped.
			if (sslState.Phase == SslPhase.Established)
			{
				filter.SendData(data, offset, length, 1);
			}
			else if (sslState.Phase == SslPhase.None)
			{
				sslState.Session.WriteWithBuffer(data, offset, length, 1);
			}
		}

		public void SetEncryptData(byte[] data, int offset, int length)
		{
			if (sslState.Phase == SslPhase.Started)
			{
				// Each handshake call is wrapped in a transitional phase, so callbacks raised
				// inside SSLDataIn see that phase. Exactly two incoming chunks move Started to
				// Established.
				sslState.Phase = SslPhase.ReadingHello;
				filter.SSLDataIn(data, offset, length);
				sslState.Phase = SslPhase.HelloRead;
			}
			else if (sslState.Phase == SslPhase.HelloRead)
			{
				sslState.Phase = SslPhase.ReadingFinished;
				filter.SSLDataIn(data, offset, length);
				sslState.Phase = SslPhase.Established;
			}
			else if (sslState.Phase == SslPhase.Established)
			{
				filter.SSLDataIn(data, offset, length);
			}
			else if (sslState.Phase == SslPhase.None)
			{
				// Before StartSSL, incoming bytes go to the decrypt receiver unchanged, so
				// SetDecryptReceiver must be called first.
				sslState.Receiver.Write(data, offset, length);
			}
		}

		public void SetDecryptReceiver(ITlsDecryptReceiver oDecryptRecevier)
		{
			sslState.Receiver = oDecryptRecevier;
		}

		public void FireDataIn(byte[] dataInB, int dataInI, int dataInL)
		{
			sslState.Receiver.Write(dataInB, dataInI, dataInL);
		}

		public void FireError(int errorCode, string description)
		{
			sslState.Daemon.ForwardRequest(((SocketSession)sslState.Session).UpdateTimeout(), errorCode, description);
		}

		public void FireSSLClientAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
		}

		public void FireSSLConnected()
		{
		}

		public void FireSSLDataOut(byte[] dataOutB, int dataOutI, int dataOutL)
		{
			try
			{
				// Encrypted output from the filter goes straight onto the session socket.
				sslState.Session.WriteWithBuffer(dataOutB, dataOutI, dataOutL, 1);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void FireSSLDisconnected()
		{
		}

		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
		}

		public void FireSSLStatus(string statusMessage)
		{
			sslState.Daemon.ForwardMessage(((SocketSession)sslState.Session).UpdateTimeout(), statusMessage);
		}

		internal static bool AreDecimalsEqual(decimal current, decimal val, short flag, int shift)
		{
			// Compares the values only when the combined flag and shift equal 87; otherwise the
			// result is false.
			if ((flag ^ shift) - 87 != 0)
			{
				return false;
			}
			return current == val;
		}
	}
}
