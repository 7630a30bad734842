using System;

namespace DataAccess
{
	internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
	{
		private static readonly byte[] LineFeed = new byte[] { 10 };

		/// <summary>
		/// The socket connected (error null) or failed to. Without a proxy the connection is set up
		/// at once (Initialize); through a proxy the handshake of its type starts, with the
		/// caller's line settings kept for ApplyLineSettings. As 015's ChannelHost.OnSocketConnected.
		/// </summary>
		internal void ProcessRequest(ProtocolException error)
		{
			if (error != null)
			{
				SendMessage("Remote host disconnected.", error);
				CaptureException(error);
				ProcessResult(error);
				return;
			}
			UpdateStart();
			((ConnectionBuffer)this).OpenFile();
			try
			{
				if (reader == null || reader.GetNodeLevel() == 0 || !reader.IsEnabled())
				{
					Initialize();
					return;
				}
				autoFlush = transport.IsRecording();
				state.Buffer = transport.GetKeyBytes();
				transport.SetRecording(false);
				TokenReader.ResetBuffer();
				state.CurrentToken.ResetBuffer();
				Stage = 1;
				switch (reader.GetNodeLevel())
				{
					case 1:
						// The CONNECT reply is read line by line, split on LF.
						transport.SetKeyBytes(LineFeed);
						state.Scratch = null;
						SendTunnelRequest(null);
						break;
					case 4:
					case 5:
						transport.SetRecording(true);
						SendTunnelRequest(GetServerName() + " " + (string)Authenticate(GetServerName(), reader.GetUser(), reader.GetDatabase(), GetText2(), string.Empty));
						break;
					case 6:
					case 8:
						transport.SetRecording(true);
						outbox.Initialize();
						SendTunnelRequest(null);
						break;
					case 2:
						// A SOCKS4 reply is always 8 bytes.
						transport.SetKeyBytes(DeferredResult.EmptyBytes);
						transport.SetBufferSize(8);
						SendErrorPacket();
						break;
					case 3:
						// SOCKS5 starts waiting for the 2-byte method reply.
						transport.SetKeyBytes(DeferredResult.EmptyBytes);
						transport.SetBufferSize(2);
						SendPacketHeader();
						break;
				}
			}
			catch (ProtocolException ex)
			{
				CaptureException(ex);
				try
				{
					transport.SetPair(false, false);
				}
				catch (ProtocolException)
				{
				}
			}
		}

		/// <summary>
		/// The first CONNECT to the proxy: with an authorization (NTLM or Negotiate) its token,
		/// else the proxy's Basic credentials when set.
		/// </summary>
		private void SendTunnelRequest(string authorization)
		{
			string request = "CONNECT " + GetText2() + ":" + GetCursor() + " HTTP/1.0\r\n";
			if (authorization != null)
				request += "Proxy-Authorization: " + authorization + "\r\nProxy-Connection: Keep-Alive\r\n";
			else if (reader.GetNodeLevel() == 1 && reader.GetServer().Length > 0)
				request += "Proxy-Authorization: Basic " + reader.GetServer() + "\r\n";
			SendPacket(App.Messaging.StringUtil2.GetLatin1Bytes(request + BuildConnectionString() + "\r\n"));
		}

		/// <summary>
		/// The reply to a plain CONNECT, line by line: the status line is kept, and at the empty
		/// line that ends the headers a 2xx status opens the tunnel; any other is error 118.
		/// </summary>
		private void AppendBytes(byte[] data, bool complete)
		{
			if (state.Scratch == null)
			{
				state.CurrentToken.LoadContent(data);
				if (!complete)
					return;
				byte[] line = state.CurrentToken.ToArray();
				int length = line.Length > 0 && line[line.Length - 1] == 13 ? line.Length - 1 : line.Length;
				state.Scratch = new byte[length];
				Array.Copy(line, state.Scratch, length);
				return;
			}
			if (!complete || data.Length != 0 && data[0] != 13)
				return;
			// Index 9 of "HTTP/1.x NNN" is the status code's first digit.
			if (state.Scratch.Length > 9 && state.Scratch[9] == (byte)'2')
			{
				transport.SetRecording(autoFlush);
				transport.SetKeyBytes(state.Buffer);
				Initialize();
				return;
			}
			throw new ProtocolException(118, "Firewall error. " + App.Messaging.StringUtil2.ToLatin1String(state.Scratch) + ".");
		}

		/// <summary>
		/// The SOCKS5 replies on Stage: 1 the chosen method (2 sends the credentials, 0 the
		/// connect request), 2 the credentials' status, 3 the connect reply's head (its address
		/// type gives the length of the rest), 4 the rest, after which the tunnel is open.
		/// </summary>
		private void ProcessPacket(byte[] data, bool complete)
		{
			switch (Stage)
			{
				case 1:
					if (data[1] == 2)
					{
						Stage = 2;
						SendCombinedBuffers();
						return;
					}
					if (data[1] != 0)
						throw new ProtocolException(118, "Firewall error. Authentication method not accepted by server.");
					SendConnectRequest();
					return;
				case 2:
					if (data[1] != 0)
						throw new ProtocolException(118, "Firewall error. User " + reader.GetUser() + " not accepted.");
					SendConnectRequest();
					return;
				case 3:
					if (data[1] != 0)
					{
						string reason = data[1] < KnownNames.Length ? KnownNames[data[1]] : "Unassigned";
						throw new ProtocolException(118, "Firewall error. " + data[1] + ": " + reason + ".");
					}
					int length;
					switch (data[3])
					{
						case 1:
							length = 5;
							break;
						case 3:
							length = data[4] + 2;
							break;
						case 4:
							length = 17;
							break;
						default:
							throw new ProtocolException(118, "Firewall error. Address type not supported.");
					}
					Stage = 4;
					transport.SetBufferSize(length);
					return;
				case 4:
					transport.SetKeyBytes(state.Buffer);
					Initialize();
					return;
			}
		}

		/// <summary>
		/// The SOCKS5 connect request for the remote host and port; the reply's head is 5 bytes.
		/// </summary>
		private void SendConnectRequest()
		{
			Stage = 3;
			transport.SetBufferSize(5);
			byte[] address = (byte[])EncodeText(GetText2());
			byte[] request = new byte[address.Length + 5];
			request[0] = 5;
			request[1] = 1;
			Array.Copy(address, 0, request, 3, address.Length);
			request[3 + address.Length] = (byte)(GetCursor() >> 8);
			request[4 + address.Length] = (byte)(GetCursor() & 255);
			SendPacket(request);
		}
	}
}
