/*
 * Builds and parses a WINDOW_UPDATE frame whose payload is one 32-bit window size increment.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	/// <summary>
	/// WINDOW_UPDATE frame (Type = 0x08)
	/// </summary>
	internal sealed class WindowUpdateFrame : Frame
	{

		private int windowSizeIncrement;

		public void SetWindowSizeIncrement(int value)
		{
			windowSizeIncrement = value;
		}

		/// <summary>
		/// Hides the base GetFrameType and returns the increment; the real type is reached through
		/// a Frame reference.
		/// </summary>
		public new int GetFrameType()
		{
			return windowSizeIncrement;
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			buffer.WriteInt32(windowSizeIncrement);

			SetFrameType(WindowUpdateFrameType);
			SetPayload(buffer.ToArray());//WindowSizeIncrement

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);

			ByteReader reader = new ByteReader(GetPayload());
			// Read as a full 32-bit int, with no bit masked off.
			windowSizeIncrement = reader.ReadInt32();

		}
	}
}
