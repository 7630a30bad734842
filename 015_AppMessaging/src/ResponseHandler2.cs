using System.Net.Sockets;

namespace App.Messaging
{
	/// <summary>
	/// Sends DNS queries over a TCP channel and passes the answers back to the resolver.
	/// </summary>
	sealed internal class ResponseHandler2 : IConnectionOptions, IClientEvents
	{
		// for sending the response to
		DnsResolver resolver = null;

        ChannelHost socketReader = null;

		int httpBufferBytes;
		int mLengthCounter = 0;

		/// Constructor with meta info
		public ResponseHandler2(DnsResolver resolver, ChannelHost reader)
		{
			this.resolver = resolver;
			socketReader = reader;

			// data members:
			httpBufferBytes = 0;
			mLengthCounter = 0;
		}

		/// Write the query, preceded by its two byte length, to the TCP channel
		public void SendQuery(byte[] query)
		{
			// query length bytes
			httpBufferBytes = 0;

			mLengthCounter = 0;

			ByteBuffer4 packet = new ByteBuffer4();

			// write out the length bytes
			packet.AppendByte((byte)((query.Length >> 8) & 0xFF)); // LENGTH BYTES
			packet.AppendByte((byte)((query.Length) & 0xFF));

			// write out the request
			packet.Append(query);

			socketReader.UP(packet.ToArray());
		}

		// no op (required):
		public void OnLogMessage(int level, string message) { }
		public void OnHostKeyCheck(string host, int port, string key) { }
		public void OnDebugMessage(string message) { }
		public void OnCertificateReceived(byte[] data, string name, string value, string extra, bool[] flags) { }

		/// Read back the length prefix and the answer from the TCP channel
		public void OnDataReceived(byte[] data, bool eol)
		{
			int index = 0;
			for (;
				(mLengthCounter < 2) && (index < data.Length);
				++index)
			{
				mLengthCounter++;

				httpBufferBytes |= (0xFF & data[index]) << (8 * (2 - mLengthCounter));
			}

			if ((mLengthCounter == 2) && (index < data.Length))
			{
				// skip the header:
				if (index > 0)
				{
					byte[] body = new byte[data.Length - index];
					Platform.CopyBytes(data, index, body, 0, body.Length);
					data = body;
				}

				resolver.OnDataReceived(data, socketReader.Gx(), socketReader.GetMailboxSize());
				httpBufferBytes -= data.Length;

				if (httpBufferBytes <= 0)
				{
					try
					{
						socketReader.A(false, false); // close socket and socketReader
					}
					catch (CodedException) {}
				}
			}
		}

		public void OnCommandFailed(int code, string description) { }

		public void OnStatusChanged(int code, string description)
		{
			resolver.RaiseError(code, description);
		}

		public void OnCompleted() { }
	}
}
