/*
 * Builds and parses a PING frame whose whole payload is the opaque data, with flag 1 marking an
 * acknowledgement.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	/// <summary>
	/// PING frame (Type = 0x06)
	/// </summary>
	internal sealed class PingFrame : Frame
	{

		public const int AckFlag = 1;

		private byte[] opaqueData;

		public void SetOpaqueData(byte[] value)
		{
			opaqueData = value;
		}

		/// <summary>
		/// Hides the base GetFrameType and returns the stored opaqueData reference.
		/// </summary>
		public new byte[] GetFrameType()
		{
			return opaqueData;
		}

		public bool IsAck()
		{
			return (GetFlags() & AckFlag) == AckFlag;
		}

		public void SetAck()
		{
			SetFlags(GetFlags() | AckFlag);
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			buffer.WriteBytes(opaqueData);

			SetFrameType(PingFrameType);
			SetPayload(buffer.ToArray());//Data (8)

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);

			ByteReader reader = new ByteReader(GetPayload());
			opaqueData = reader.ReadRemaining();

		}
	}
}
