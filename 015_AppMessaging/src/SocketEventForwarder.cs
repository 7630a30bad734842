/*
 * Passes SocketSession callbacks to the owning ProxySocketClient, with one client call per
 * override and no logic of its own. The pairing is not by name: a sent message reports the proxy
 * connection, a queued one a failed connect, and connect and disconnect drive SSL auto-start and
 * the SSL-authenticated reset.
 */
using App.Messaging;

namespace App.Messaging {
	internal sealed class SocketEventForwarder : SocketSession
	{
		private ProxySocketClient client;

		public SocketEventForwarder(ProxySocketClient owner, System.Net.Sockets.Socket socket, object state) : base(owner, socket, state)
		{
			client = owner;
		}

		public override void OnMessageSent(MailException info)
		{
			client.OnProxyConnected(info);
		}

		public override void OnMessageQueued(MailException info)
		{
			client.OnConnectFailed(info);
		}

		public override void OnDataReceived(byte[] data, bool complete)
		{
			client.OnDataReceived(data, complete);
		}

		public override void OnMessageFailed(MailException info)
		{
			client.OnSocketError(info);
		}

		public override void OnConnected()
		{
			client.CheckSslAutoStart();
		}

		public override void OnDisconnected()
		{
			client.ResetSslAuthenticated();
		}

		public override void OnChunkReceived(int code, byte[] data)
		{
			client.RaiseReserved(code, data);
		}
	}
}
