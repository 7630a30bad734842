/*
 * Walks a variable-length header one field at a time: a 3-byte field, a 1-byte flags value, 6 more
 * bytes, then optional parts chosen by flag bits 4 (two-byte length plus that many bytes), 8 and
 * 16 (zero-terminated strings) and 2 (two trailing bytes). Each OnData call handles the field
 * StateDecoder just delivered, moves state to the next field and requests its size with
 * SetRemaining, where 0 ends decoding.
 */
namespace App.Messaging
{
	internal sealed class HeaderStateDecoder : StateDecoder
	{
		internal const int StateSignature = 100;
		internal const int StateVersion = 110;
		internal const int StateFlags = 120;
		internal const int StateExtraLength = 130;
		internal const int StateExtraData = 131;
		internal const int StateNameLength = 140;
		internal const int StateCommentLength = 150;
		internal const int StateDone = 160;
		/// <summary>
		/// Later states test bits 4, 8, 16 and 2 in that fixed order, so optional parts are always
		/// visited in that sequence.
		/// </summary>
		internal int flags;
		internal int state = 100;
		internal ByteBuffer2 bitBuffer = new ByteBuffer2();
		public HeaderStateDecoder()
		{
			this.SetRemaining(3);
			this.state = StateSignature;
		}
		public override void OnData(byte[] data, int offset, int count)
		{
			int current = this.state;
			switch (current)
			{
				case 100:
				{
					this.state = StateVersion;
					this.SetRemaining(1);
					break;
				}

				case 110:
				{
					this.flags = data[offset];
					this.state = StateFlags;
					this.SetRemaining(6);
					break;
				}

				case 120:
				{
					// With none of bits 4, 8, 16 or 2 set, decoding ends after the 6-byte field.
					if ((this.flags & 4) != 0)
					{
						this.state = StateExtraLength;
						this.SetRemaining(2);
						break;
					}
					if ((this.flags & 8) != 0)
					{
						this.state = StateNameLength;
						this.SetRemaining(1);
						break;
					}
					if ((this.flags & 16) != 0)
					{
						this.state = StateCommentLength;
						this.SetRemaining(1);
						break;
					}
					if ((this.flags & 2) != 0)
					{
						this.state = StateDone;
						this.SetRemaining(2);
						break;
					}
					this.SetRemaining(0);
					break;
				}

				case 130:
				{
					// Little-endian length: bytes 0x10 and 0x01 give 16 + 256 = 272 bytes of extra
					// data, and a zero length goes straight to the name check.
					int low = data[offset] & 255;
					int high = data[offset + 1] & 255;
					int length = low + (high << 8);
					if (length > 0)
					{
						this.state = StateExtraData;
						this.SetRemaining(length);
						break;
					}
					if ((this.flags & 8) != 0)
					{
						this.state = StateNameLength;
						this.SetRemaining(1);
						break;
					}
					if ((this.flags & 16) != 0)
					{
						this.state = StateCommentLength;
						this.SetRemaining(1);
						break;
					}
					if ((this.flags & 2) != 0)
					{
						this.state = StateDone;
						this.SetRemaining(2);
						break;
					}
					this.SetRemaining(0);
					break;
				}

				// The extra bytes are not read; the early SetRemaining(0) stands only when no
				// later flag bit is set.
				case 131:
				{
					this.SetRemaining(0);
					if ((this.flags & 8) != 0)
					{
						this.state = StateNameLength;
						this.SetRemaining(1);
						break;
					}
					if ((this.flags & 16) != 0)
					{
						this.state = StateCommentLength;
						this.SetRemaining(1);
						break;
					}
					if ((this.flags & 2) != 0)
					{
						this.state = StateDone;
						this.SetRemaining(2);
						break;
					}
					this.SetRemaining(0);
					break;
				}

				// A non-zero byte leaves remaining at 1, so Process delivers the next byte to this
				// same state until the zero terminator.
				case 140:
				{
					if ((byte)(data[offset] & 255) == 0)
					{
						if ((this.flags & 16) != 0)
						{
							this.state = StateCommentLength;
							this.SetRemaining(1);
							break;
						}
						if ((this.flags & 2) != 0)
						{
							this.state = StateDone;
							this.SetRemaining(2);
							break;
						}
						this.SetRemaining(0);
					}
					break;
				}

				case 150:
				{
					if ((byte)(data[offset] & 255) == 0)
					{
						if ((this.flags & 2) != 0)
						{
							this.state = StateDone;
							this.SetRemaining(2);
							break;
						}
						this.SetRemaining(0);
					}
					break;
				}

				case 160:
				{
					this.SetRemaining(0);
					break;
				}
			}
		}
	}
}
