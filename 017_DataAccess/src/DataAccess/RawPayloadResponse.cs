using System;

namespace DataAccess
{
	/// <summary>
	/// A reply whose tokens are already written (pre-login, login, a DONE): SendPacket sends them
	/// in packets of the given type, size and session id, the last one marked end of message.
	/// </summary>
	internal sealed class RawPayloadResponse : TdsPacketWriter
	{
		private readonly byte[] payload;

		public RawPayloadResponse(int size, short type, short spid, MelmeTro.core.ISocketWriter writer, byte[] payload)
			: base(size, type, spid, writer)
		{
			this.payload = payload;
		}

		public override void SendPacket()
		{
			WriteData(payload, 0, payload.Length);
			FinishPacket();
		}

		/// <summary>
		/// The payload is complete as given; it takes no further tokens or results.
		/// </summary>
		public override void BeginPacket(short status, short curCmd, long rowCount)
		{
			throw new NotSupportedException();
		}

		public override void HandleResult(MelmeTro.core.ITDSResult result)
		{
			throw new NotSupportedException();
		}

		public override long GetMessageLength()
		{
			return payload.Length;
		}
	}
}
