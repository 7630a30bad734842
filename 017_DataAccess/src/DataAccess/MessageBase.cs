/*
 * Reads and writes one tag-length-value frame: ParseFrame reads a tag byte, a short or multi-byte
 * length and then the body. Progress is kept in fields, so a call on incomplete data leaves the
 * offset unchanged and a later call resumes where it stopped. Parse needs a complete frame in one
 * array, and IsDone marks completion. RaiseError checks the read tag against the expected tag held
 * in Length, and WriteTo emits Buffer under that tag through ByteBuffer4.
 */
namespace DataAccess
{
	using System;

	internal class MessageBase
	{
		/// <summary>
		/// Expected tag rather than a byte count: RaiseError compares it with the read tag, and
		/// WriteTo writes it as the tag.
		/// </summary>
		internal int Length = 5;

		internal byte[] Buffer = new byte[0];

		internal bool IsReady = true;

		internal bool Active = true;

		internal int Position = 0;

		internal int Flags = 0;

		/// <summary>
		/// Body length decoded by ReadLength.
		/// </summary>
		internal int Count = 0;

		/// <summary>
		/// Set when the length byte is 0x80 with no length bytes after it, so the body has no
		/// stated size and ends with two zero bytes.
		/// </summary>
		internal bool IsFinal = false;

		internal bool IsPending = false;

		internal bool IsDone = false;

		internal nsoftware.core.IDataEvents Events;

		static MessageBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public MessageBase()
		{
		}

		public void SetLength(int value)
		{
			Length = value;
		}

		public void SetReady(bool value)
		{
			IsReady = value;
		}

		public void SetActive(bool value)
		{
			Active = value;
		}

		public bool IsEnabled()
		{
			return Active;
		}

		public virtual void WriteTo(ByteBuffer4 buffer)
		{
			buffer.WriteTagged(Buffer, Length);
		}

		public void Parse(byte[] data)
		{
			this.ParseFrame(data, 0);
			if (!IsDone)
			{
				throw new AppException(447, ReturnValueCommand.DecodeTableEntry(1079443075, 9, 7, 9L));
			}
		}

		/// <summary>
		/// While IsPending is set, ReadLength is skipped, so a caller can retry with more data
		/// without rereading the header. A stated length of zero finishes before the tag check.
		/// </summary>
		public virtual int ParseFrame(byte[] data, int offset)
		{
			if (IsDone)
			{
				return offset;
			}

			if (!IsPending)
			{
				offset = this.ReadLength(data, offset);
				if (!IsPending)
				{
					return offset;
				}
			}

			if (!this.IsFinal && Count == 0)
			{
				IsDone = true;
				return offset;
			}

			if (IsReady)
			{
				RaiseError();
			}

			offset = this.ParseBody(data, offset);
			if (IsDone)
			{
				this.OnBeforeWrite();
			}

			return offset;
		}

		protected internal virtual int ParseBody(byte[] data, int offset)
		{
			if (this.IsFinal)
			{
				throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(0, 5, 675233239));
			}

			// If the body is not fully present, the offset comes back unchanged and IsPending
			// stays set, so a later call retries from the body start.
			if (!IsPending || offset + Count > data.Length)
			{
				return offset;
			}

			Buffer = StringDecoder.SliceBytes(data, offset, Count);
			offset += Count;
			IsDone = true;
			offset = ReadEscapedValue(data, offset);
			return offset;
		}

		protected internal virtual void OnBeforeWrite()
		{
		}

		public int ReadLength(byte[] data, int offset)
		{
			if (data.Length - offset < 2)
			{
				return offset;
			}

			// Tag byte. A tag whose low five bits are all ones (31) is rejected.
			Flags = ReadByte(data, offset++);
			int headerSize = 1;
			if ((Flags & 31) == 31)
			{
				throw new AppException(305, ResponseParser.DecodeStringFromTable(4, 851919341, '\u008D'));
			}

			int lengthByte = ReadByte(data, offset++);
			headerSize++;
			// Ignoring bit 0x20, a zero tag with a zero length, as in bytes 00 00, is an end
			// marker with no body.
			IsDone = (Flags & -33) == 0 && (lengthByte & -33) == 0;
			if (IsDone)
			{
				return offset;
			}

			// With the high bit clear, the byte itself is the length, from 0 to 127.
			if ((lengthByte & 128) <= 0)
			{
				Count = lengthByte;
			}
			else
			{
				lengthByte &= ~128;
				this.IsFinal = lengthByte == 0;
				if (this.IsFinal)
				{
					IsPending = true;
					return offset;
				}

				if (lengthByte > 4)
				{
					throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
				}

				// Long form: bytes 82 01 00 give Count = 256 and a headerSize of 4.
				Count = 0;
				if (offset + lengthByte > data.Length)
				{
					// Stepping back two bytes returns to the tag byte, so the whole header is
					// reread when more data arrives.
					return offset - 2;
				}

				for (int i = 0; i < lengthByte; i++)
				{
					Count = (Count << 8 | ReadByte(data, offset++));
					headerSize++;
				}
			}

			IsPending = true;
			Position = headerSize;
			return offset;
		}

		protected internal int ReadByte(byte[] data, int offset)
		{
			int value = (data[offset] & 255);
			return value;
		}

		public byte[] GetBytes()
		{
			return this.BuildEnvelope().Buffer as byte[];
		}

		public DatabaseHelper BuildEnvelope()
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			this.WriteTo(buffer);
			return buffer.GetResult();
		}

		protected internal void RaiseError()
		{
			// Bit 0x20 is masked on both sides, so tags that differ only in that bit still match.
			if ((Flags & -33) == (Length & -33))
			{
				return;
			}

			object[] parts = new object[4];
			parts[0] = MelmeTro.Formatters.toitalic.DecodeString(991511761, '\u0080', 6);
			parts[1] = Length;
			parts[2] = nsoftware.IPWorks.ECertMgr.DecodeString(5, 5, 675233220);
			parts[3] = Flags;
			throw new AppException(222, ArrayJoiner.JoinValues(parts, 'ͮ', '̄'));
		}

		public void SyncLength()
		{
			Length = Flags;
		}

		public int ReadEscapedValue(byte[] data, int offset)
		{
			if (this.IsFinal)
			{
				if (offset + 1 >= data.Length)
				{
					return offset;
				}

				// The body with no stated size must be followed by two zero bytes, which are
				// consumed here.
				if (ReadByte(data, offset) != 0 || ReadByte(data, offset + 1) != 0)
				{
					throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ø', 2));
				}

				offset += 2;
			}

			IsDone = true;
			return offset;
		}
	}
}
