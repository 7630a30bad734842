/*
 * Parses a variable-length header on top of ChunkDecoder. Each OnChunk call receives the number of
 * bytes last requested with SetRemaining, acts on them and requests the next count. A count of
 * zero completes the header.
 */
namespace App.Messaging
{
	/// <summary>
	/// Walks through a stream header field by field, using the flag byte to
	/// decide which optional fields follow.
	/// </summary>
	internal sealed class HeaderDecoder : ChunkDecoder
	{
		internal const int StateSignature = 100;
		internal const int StateHeaderByte = 110;
		internal const int StateFlags = 120;
		internal const int StateLength = 130;
		internal const int StateLengthRead = 131;
		internal const int StateExtra = 140;
		internal const int StateAfterExtra = 150;
		internal const int StateDone = 160;
		internal int flags;
		internal int state = 100;

		/// <summary>
		/// Starts by requesting 3 signature bytes, which are not checked.
		/// </summary>
		public HeaderDecoder()
		{
			SetRemaining(3);
			state = StateSignature;
		}

		public override void OnChunk(byte[] bytesArray, int offset, int length)
		{
			int st = state;
			switch (st)
			{
			case StateSignature : 
				state = StateHeaderByte;
				SetRemaining(1);
				break;
			case StateHeaderByte : 
				// After the flag byte, 6 fixed bytes are skipped. The flag bits are then tested in
				// the order 4, 8, 16, 2: each set bit adds a field, and each clear bit is passed
				// over.
				flags = bytesArray[offset];
				state = StateFlags;
				SetRemaining(6);
				break;
			case StateFlags : 
				if ((flags & 4) != 0)
				{
					state = StateLength;
					SetRemaining(2);
				}
				else if ((flags & 8) != 0)
				{
					state = StateExtra;
					SetRemaining(1);
				}
				else if ((flags & 16) != 0)
				{
					state = StateAfterExtra;
					SetRemaining(1);
				}
				else if ((flags & 2) != 0)
				{
					state = StateDone;
					SetRemaining(2);
				}
				else
				{
					SetRemaining(0);
				}
				break;
			case StateLength : 
				// Two-byte length, low byte first: bytes 5 and 1 give 5 + 256 = 261 bytes to skip.
				// A zero length moves straight on to the next flag.
				int unsignedbyte = bytesArray[offset] & 0xff;
				int ehs_len = bytesArray[offset + 1] & 0xff;
				int ehs = unsignedbyte + (ehs_len << 8);
				if (ehs > 0)
				{
					state = StateLengthRead;
					SetRemaining(ehs);
				}
				else if ((flags & 8) != 0)
				{
					state = StateExtra;
					SetRemaining(1);
				}
				else if ((flags & 16) != 0)
				{
					state = StateAfterExtra;
					SetRemaining(1);
				}
				else if ((flags & 2) != 0)
				{
					state = StateDone;
					SetRemaining(2);
				}
				else
				{
					SetRemaining(0);
				}
				break;
			case StateLengthRead : 
				SetRemaining(0);
				if ((flags & 8) != 0)
				{
					state = StateExtra;
					SetRemaining(1);
				}
				else if ((flags & 16) != 0)
				{
					state = StateAfterExtra;
					SetRemaining(1);
				}
				else if ((flags & 2) != 0)
				{
					state = StateDone;
					SetRemaining(2);
				}
				else
				{
					SetRemaining(0);
				}
			    break;
			case StateExtra : 
				// Fields for bits 8 and 16 are read one byte at a time. A non-zero byte breaks
				// with the count still 1, so reading continues until a zero byte ends the field.
				if (((byte) (bytesArray[offset] & 0xff)) != 0)
				{
					break;
				}
				if ((flags & 16) != 0)
				{
					state = StateAfterExtra;
					SetRemaining(1);
				}
				else if ((flags & 2) != 0)
				{
					state = StateDone;
					SetRemaining(2);
				}
				else
				{
					SetRemaining(0);
				}
				break;
			case StateAfterExtra : 
				if (((byte) (bytesArray[offset] & 0xff)) != 0)
				{
					break;
				}
				if ((flags & 2) != 0)
				{
					state = StateDone;
					SetRemaining(2);
				}
				else
				{
					SetRemaining(0);
				}
				break;
			case StateDone : 
				// The final 2-byte field ends the header.
				SetRemaining(0);
				break;
			}
		}
	}
}
