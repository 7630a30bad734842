using System;
using App.Messaging;

namespace App.Messaging
{
	internal sealed class RequestHandler : ConnectionServer
	{
		private OAuthAuthenticator authenticator;

		private bool accepting;

		public RequestHandler(OAuthAuthenticator owner, object syncRoot) : base(owner, syncRoot)
		{
			this.authenticator = owner;
			this.TL(true);
			this.Uo(65536);
		}

		public void SetAccepting(bool value)
		{
			this.accepting = value;
		}

		public bool GetPagerId()
		{
			return this.accepting;
		}

		public void HandleRequest(string host, int port)
		{
			// Stop any earlier listening first, so the port and host below are never changed while
			// the old listener is still accepting.
			this.ResetState();
			this.GP();
			this.SetLocalPort(port);
			// The host is only set when PG rejects it; otherwise whatever host is already set
			// stays.
			if (!StringUtil2.IsNullOrEmpty(host))
			{
				this.SetLocalHost(host);
			}
			this.SetSecureFlag(true);
			this.SetListening(true);
			this.UQ(true);
			// With SSL a certificate is built from the authenticator's store settings. Without it
			// the certificate is cleared, so one from an earlier run is not reused.
			if (this.authenticator.GetUseSsl())
			{
				CertificateHolder certificate = new CertificateHolder(this.authenticator.GetCertStoreType(), this.authenticator.GetCertStore(), this.authenticator.GetCertStorePassword(), this.authenticator.GetCertSubject());
				this.XJ(certificate);
				this.mF(0);
				return;
			}
			this.XJ(null);
			this.mF(3);
		}

		public void ResetState()
		{
			this.accepting = false;
			this.UQ(false);
			this.A(false, false);
			// Poll until Gk reports true, letting the authenticator work and updating connections
			// every 20 between checks.
			while (!this.Gk())
			{
				this.authenticator.Tc();
				this.UpdateConnections(20);
			}
			this.SetListening(false);
		}

		protected internal override void RaiseDataReceived(string connectionId, byte[] data, bool endOfLine)
		{
			// Data arriving while not accepting, or with no bytes, is dropped.
			if (this.accepting && data.Length > 0)
			{
				string text = StringUtil2.DecodeUtf8(data);
				// Only GET requests are passed on. The text after "GET " up to the last space goes
				// to the authenticator with the connection id.
				if (text.StartsWith("GET "))
				{
					text = StringUtil2.Substring(text, 4, text.LastIndexOf(" "));
					this.authenticator.CombinePath(connectionId, text);
				}
			}
		}

		protected internal override bool CanAcceptConnection()
		{
			return true;
		}

		/// <summary>
		/// Every client address and port is accepted.
		/// </summary>
		protected internal override void CheckClient(string address, int port, bool[] accept)
		{
			accept[0] = true;
		}
	}
}
