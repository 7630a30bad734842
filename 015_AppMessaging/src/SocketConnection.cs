/*
 * Adapts one accepted socket to a ConnectionServer. Each ChannelHost callback is forwarded to the
 * server tagged with this connection's Name, and incoming bytes are passed on through SendRaw. It
 * also keeps a byte buffer set by callers and a readiness flag, and it can drop one matching first
 * chunk after SSL start mode is enabled.
 */
using System;

namespace App.Messaging
{
	internal sealed class SocketConnection : ChannelHost, ICloneable
	{
		protected internal bool IsReady;

		// This is the connection's identifier
		protected internal String Name;

		// Byte data to be processed.
		private byte[] buffer = AuthenticatorSettings.EmptyBytes;

        private ConnectionServer server;

		private int headerSkip;

		internal SocketConnection(ConnectionServer parent, System.Net.Sockets.Socket s, Object handle, string uniqueId) : base(null, s, handle)
		{
			server = parent;
			Name = uniqueId;
		}

		override public void SetActive(bool isReady)
		{
			this.IsReady = isReady;
		}

		override public bool IsActive()
		{
			return this.IsReady;
		}

        public void SendData(ByteStream msg)
        {
            SendStream(msg);
        }

		public string GetLevel()
		{
			return Name;
		}

		public byte[] GetResponse()
		{
			return buffer;
		}

        public void SetBuffer(byte[] bytes) {
            buffer = bytes;
        }

		public void SetBufferRange(byte[] bytes, int offset, int length)
		{
			// Hold on to our data.
            SetBuffer(StringUtil2.CopyRange(bytes, offset, length));
		}

		public string GetText()
		{
			return GetLocalHost();
		}

		public override void OnSslStartModeChanged()
		{
			// Only whether headerSkip is positive matters: it arms ProcessBytes to inspect just
			// the next chunk.
			this.headerSkip = this.GetUseSsl() ? 16 : 0;
		}

		public override void OnBound(int errorNum, String message)
		{
			server.OnConnectionClosed(Name, errorNum, message);
		}

		public override void OnIdle()
		{
			server.SetCipherSuites(Name);
		}

		public override void ProcessBytes(byte[] bytes, bool defer)
		{
			// While armed, a chunk of at least four bytes that starts 20, 0, 0, 12 is swallowed.
			// Any chunk, swallowed or not, disarms the check, so at most one chunk is dropped each
			// time it is armed.
			if (this.headerSkip > 0 
				&& bytes.Length >= 4
				&& bytes[0] == 20
				&& bytes[1] == 0
				&& bytes[2] == 0
				&& bytes[3] == 12)
			{
				this.headerSkip = 0;
				return;
			}

			this.headerSkip = 0;

			server.SendRaw(Name, bytes, defer);
		}

		public override void OnDisconnected(int errorNum, String message)
		{
			server.CloseAndRemove(Name, errorNum, message);
		}

		public override void OnStatus(int errorNum, String message)
		{
			server.Log(Name, errorNum, message);
		}

		public override void OnCertificateReceived(byte[] response, String col, String outq, String library, bool[] eFlags)
		{
			server.NotifyFile(Name, response, col, outq, library, eFlags);
		}

		public override void OnDebugMessage(string libraryName)
		{
			server.NotifyMessage(Name, libraryName);
		}

		public object Clone()
		{
			// ICloneable is satisfied by always throwing CodedException 702.
			throw new CodedException(702, "Clone is not supported by Connection.");
		}
	}
}
