/*
 * Builds and parses a GOAWAY payload: a 32-bit last stream id, a 32-bit error code and optional
 * trailing debug data.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	/// <summary>
	/// GOAWAY frame (Type = 0x07)
	/// </summary>
	internal sealed class GoAwayFrame : Frame
	{
		private int lastStreamId;

		private int errorCode;

		private byte[] debugData;

		public void SetLastStreamId(int value)
		{
			lastStreamId = value;
		}

		/// <summary>
		/// Hides the base SetFlags and stores the error code; GetFrameType likewise returns the
		/// error code, so the real header fields are reached through a Frame reference.
		/// </summary>
		public new void SetFlags(int value)
		{
			errorCode = value;
		}

		public void SetDebugData(byte[] value)
		{
			this.debugData = value;
		}

		public int GetLastStreamId()
		{
			return lastStreamId;
		}

		public new int GetFrameType()
		{
			return errorCode;
		}

		public byte[] GetDebugData()
		{
			return this.debugData;
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			buffer.WriteInt32(lastStreamId);
			buffer.WriteInt32(errorCode);
			if (this.debugData != null)
			{
				buffer.WriteBytes(this.debugData);
			}

			SetFrameType(GoAwayFrameType);
			SetPayload(buffer.ToArray());

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);

			ByteReader reader = new ByteReader(GetPayload());
			lastStreamId = reader.ReadInt32();
			errorCode = reader.ReadInt32();

			// An 8-byte payload leaves debugData unchanged, which is null on a fresh instance.
			if (reader.Available() > 0)
			{//data
				this.debugData = reader.ReadRemaining();
			}

		}
	}
}
