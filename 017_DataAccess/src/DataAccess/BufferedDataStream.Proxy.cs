using System;

namespace DataAccess
{
	internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
	{
		/// <summary>
		/// Starts the connect timing (the deadline at the configured depth) and clears the TLS state.
		/// </summary>
		private void Reset2()
		{
			UpdateDeadline();
			State = 0;
		}

		/// <summary>
		/// Detects the system's proxy for a host the settings do not bypass; as in 015's ChannelHost,
		/// nothing is detected and the configured proxy stays.
		/// </summary>
		private void ParseRecord()
		{
		}

		/// <summary>
		/// Sends a proxy handshake message on the socket.
		/// </summary>
		private void SendPacket(byte[] data)
		{
			transport.SetState(data);
		}

		/// <summary>
		/// A host as SOCKS takes it: [1, a, b, c, d] for a dotted IPv4 address, else [3, length,
		/// name bytes].
		/// </summary>
		private object EncodeText(string host)
		{
			string[] parts = host.Split('.');
			byte[] address = new byte[5];
			address[0] = 1;
			bool numeric = host.Length > 0 && parts.Length == 4;
			for (int i = 0; numeric && i < 4; i++)
			{
				byte part;
				numeric = byte.TryParse(parts[i].Trim(), out part);
				address[i + 1] = part;
			}
			if (numeric)
				return address;
			byte[] name = App.Messaging.StringUtil2.GetLatin1Bytes(host);
			address = new byte[name.Length + 2];
			address[0] = 3;
			address[1] = (byte)name.Length;
			Array.Copy(name, 0, address, 2, name.Length);
			return address;
		}

		/// <summary>
		/// The proxy authentication scheme: firewall type 4 is NTLM, 5 Negotiate.
		/// </summary>
		private string GetServerName()
		{
			return reader.GetNodeLevel() != 4 ? "Negotiate" : "NTLM";
		}

		/// <summary>
		/// The next NTLM or Negotiate token for the proxy (base64, on one line) from the proxy's
		/// challenge, empty when there is none to send.
		/// </summary>
		private object Authenticate(string scheme, string user, string password, string host, string challenge)
		{
			if (session == null)
				session = new App.Messaging.NtlmAuthenticator(false, UseSsl, Verbose2);
			try
			{
				session.SetUseNtResponse(keepAlive);
				byte[] challengeBytes = App.Messaging.StringUtil2.DecodeBase64(App.Messaging.StringUtil2.GetLatin1Bytes(challenge));
				byte[] token = session.GenerateToken(scheme, user, HostName, password, host, challengeBytes, null);
				return token == null ? string.Empty : App.Messaging.StringUtil2.ToLatin1String(App.Messaging.StringUtil2.EncodeBase64(token)).Replace("\r\n", string.Empty);
			}
			catch (Exception e)
			{
				throw new ProtocolException(0, e.Message);
			}
		}

		/// <summary>
		/// The User-Agent header line of a proxy CONNECT, when a user agent is set.
		/// </summary>
		private string BuildConnectionString()
		{
			string userAgent = reader.GetApiKey();
			return userAgent == null || userAgent.Length == 0 ? string.Empty : "User-Agent: " + userAgent + "\r\n";
		}
	}
}
