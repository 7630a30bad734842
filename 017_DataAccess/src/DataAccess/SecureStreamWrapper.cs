/*
 * Collects decrypted bytes from a TLS handler and splits them into packets. The constructor gives
 * the handler a DecryptReceiver that appends decrypted data to a buffer shared with ReadPacket.
 * ReadPacket returns one packet per call and keeps any leftover bytes. Outgoing data goes to the
 * handler through WriteEncrypted.
 */
using System;
using MelmeTro.core;

namespace DataAccess
{
	sealed class SecureStreamWrapper
	{
		private readonly TruncatingStream buffer;
		MelmeTro.core.ExprEvalException.TlsState tlsState = new MelmeTro.core.ExprEvalException.TlsState();

		static SecureStreamWrapper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public SecureStreamWrapper(ISrvTlsHandler _handler)
		{
			buffer = new TruncatingStream();
			// Stays zero until SetPosition is called; ReadPacket passes it to Packet.Read.
			maxPacketSize = 0;

			tlsState.Handler = _handler;

			tlsState.Handler.SetDecryptReceiver(new DecryptReceiver(buffer));
		}

		long maxPacketSize;
		public void SetPosition(long _size)
		{
			maxPacketSize = _size;
		}
		public void WriteEncrypted(byte[] _bytes, int _start, int _len)
		{
			tlsState.Handler.SetEncryptData(_bytes, _start, _len);
		}
		public Packet ReadPacket()
		{
			// With fewer than four buffered bytes, no parse is tried.
			if (buffer.GetLength() < 4)
				return null;
			byte[] _content = buffer.ToByteArray();
			object b = Packet.Read(_content, maxPacketSize);
			int _headlen = (b as Packet).Length;
			int bytscnt = _content.Length - _headlen;
			// The packet is not fully buffered yet, so the buffer is left untouched for a later
			// call.
			if (bytscnt < 0)
				return null;
			byte[] _dat = new byte[_headlen];
			Array.Copy(_content, 0, _dat, 0, _headlen);
			object retpack = new Packet(((Packet)b).SequenceId, _dat);
			buffer.ResetContent();
			// Only the remainder is kept: with 10 bytes buffered and a Length of 6, the last 4
			// bytes stay.
			buffer.Write(_content, _headlen, bytscnt);
			return retpack as Packet;
		}

		internal sealed class DecryptReceiver : ITlsDecryptReceiver
        {
			private readonly TruncatingStream target;

			static DecryptReceiver()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}

			public DecryptReceiver(TruncatingStream _buff)
            {
                target = _buff;
            }

			/// <summary>
			/// The handler calls this with decrypted bytes, which land in the buffer that
			/// ReadPacket reads.
			/// </summary>
			public void Write(byte[] _bytes, int off, int len)
			{
				target.Write(_bytes, off, len);
			}
		}
	}
}
