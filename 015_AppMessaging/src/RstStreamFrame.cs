/*
 * Builds and parses a RST_STREAM frame whose payload is one 32-bit error code.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// RST_STREAM frame (Type = 0x03)
	/// </summary>
	internal sealed class RstStreamFrame : Frame
	{
		private int errorCode;

		/// <summary>
		/// Hides the base SetFlags and stores the error code, so the frame flags can only be
		/// reached through base or a Frame reference.
		/// </summary>
		public new void SetFlags(int value)
		{
			this.errorCode = value;
		}

		public int GetErrorCode()
		{
			return this.errorCode;
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			buffer.WriteInt32(this.errorCode);

			SetFrameType(RstStreamFrameType);
			SetPayload(buffer.ToArray());//Error Code

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);

			ByteReader reader = new ByteReader(GetPayload());
			this.errorCode = reader.ReadInt32();
		}
	}
}
