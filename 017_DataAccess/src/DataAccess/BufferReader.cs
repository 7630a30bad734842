/*
 * Decodes one tag-length-value item from a byte array in steps and writes it back through
 * ByteBuffer4. ReadValue can be called again as more bytes arrive. ReadVarint parses the tag and
 * length header, ReadTail copies the content into Payload, and the fields keep progress between
 * calls. Subclasses override Reset to decode Payload and Accept to serialize it.
 */
using System;
using System.Collections;

namespace DataAccess
{
	internal class BufferReader
	{
		public void SetLevel(int level)
		{
			this.Level = level;
		}

		public void SetEnabled(bool enabled)
		{
			this.IsEnabled = enabled;
		}

		public void SetVisible(bool visible)
		{
			this.IsVisible = visible;
		}

		public bool IsVisible2()
		{
			return this.IsVisible;
		}

		public virtual void Accept(ByteBuffer4 buffer)
		{
			buffer.WriteTagged(this.Payload, this.Level);
		}

		/// <summary>
		/// Requires the whole item in data starting at offset 0; a partial item throws instead of
		/// waiting for more bytes.
		/// </summary>
		public void ParseBlock(byte[] data)
		{
			this.ReadValue(data, 0);
			if (!this.IsDone)
			{
				throw new ProtocolException(447, "Bad length for specified encoding");
			}
		}

		/// <summary>
		/// Returns the offset after the consumed bytes. If the header or content is still
		/// incomplete it returns early without IsDone, so the caller can retry with a longer array.
		/// Reset runs only after content was read, never for a zero-length item.
		/// </summary>
		public virtual int ReadValue(byte[] data, int offset)
		{
			if (this.IsDone)
			{
				return offset;
			}
			if (!this.IsSet)
			{
				offset = this.ReadVarint(data, offset);
				if (!this.IsSet)
				{
					return offset;
				}
			}
			if (!this.IsZero && this.BlockLength == 0)
			{
				this.IsDone = true;
				return offset;
			}
			if (this.IsEnabled)
			{
				this.ThrowMismatch();
			}
			offset = this.ReadTail(data, offset);
			if (this.IsDone)
			{
				this.Reset();
			}
			return offset;
		}

		protected internal virtual int ReadTail(byte[] data, int offset)
		{
			if (this.IsZero)
			{
				throw new ProtocolException(702, "Underlying Type Is Bigger");
			}
			// Waits until the whole content is present and leaves offset unchanged until then.
			if (!this.IsSet || offset + this.BlockLength > data.Length)
			{
				return offset;
			}
			this.Payload = ByteConverter.SliceBytes(data, offset, this.BlockLength);
			offset += this.BlockLength;
			this.IsDone = true;
			return this.SkipBytes(data, offset);
		}

		protected internal virtual void Reset()
		{
		}

		public int ReadVarint(byte[] data, int offset)
		{
			// Needs both header bytes; with fewer it consumes nothing.
			if (data.Length - offset < 2)
			{
				return offset;
			}
			this.CurrentByte = this.ReadByte(data, offset++);
			int headerLength = 1;
			if ((this.CurrentByte & 31) == 31)
			{
				throw new ProtocolException(305, "too short for identifier octet");
			}
			int lengthByte = this.ReadByte(data, offset++);
			headerLength++;
			// -33 clears bit 0x20, so two zero header bytes (ignoring that bit) end the item with
			// no content.
			this.IsDone = (this.CurrentByte & -33) == 0 && (lengthByte & -33) == 0;
			if (this.IsDone)
			{
				return offset;
			}
			if ((lengthByte & 128) == 0)
			{
				this.BlockLength = lengthByte;
			}
			else
			{
				// Long form: the low seven bits give how many big-endian length bytes follow. For
				// example, 0x82 0x01 0x00 gives BlockLength 256 and LastState 4.
				int count = lengthByte & 127;
				this.IsZero = count == 0;
				if (this.IsZero)
				{
					this.IsSet = true;
					return offset;
				}
				if (count > 4)
				{
					throw new ProtocolException(446, "length bigger than " + 4);
				}
				this.BlockLength = 0;
				if (offset + count > data.Length)
				{
					// Steps back over the tag and length bytes so a later call parses the header
					// again.
					return offset - 2;
				}
				for (int i = 0; i < count; i++)
				{
					this.BlockLength = (this.BlockLength << 8 | this.ReadByte(data, offset++));
					headerLength++;
				}
			}
			this.IsSet = true;
			this.LastState = headerLength;
			return offset;
		}

		protected internal int ReadByte(byte[] data, int offset)
		{
			int num = (int)(data[offset] & 255);
			return num;
		}

		public byte[] GetBytes()
		{
			DatabaseHelper result = this.Build();
			return (byte[])result.Buffer;
		}

		public DatabaseHelper Build()
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			this.Accept(buffer);
			return buffer.GetResult();
		}

		/// <summary>
		/// Throws when the parsed tag differs from Level, ignoring bit 0x20 in both.
		/// </summary>
		protected internal void ThrowMismatch()
		{
			if ((this.CurrentByte & -33) != (this.Level & -33))
			{
				throw new ProtocolException(222, ArrayJoiner.JoinValues(new object[]
				{
					"Invalid tag: (exptected='Ⴃվ',actual='Ⴄվ')",
					this.Level,
					"',parsed='",
					this.CurrentByte
				}, 'Ȉ', 'ɢ'));
			}
		}

		public void SyncLevel()
		{
			this.Level = this.CurrentByte;
		}

		/// <summary>
		/// When the length byte had a count of zero, the item must end with two zero bytes, which
		/// are consumed; otherwise the item is just marked done.
		/// </summary>
		public int SkipBytes(byte[] data, int offset)
		{
			if (!this.IsZero)
			{
				this.IsDone = true;
				return offset;
			}
			if (offset + 1 >= data.Length)
			{
				return offset;
			}
			if (this.ReadByte(data, offset) != 0 || this.ReadByte(data, offset + 1) != 0)
			{
				throw new ProtocolException(446, "corrupted stream - not enough bytes for length");
			}
			offset += 2;
			this.IsDone = true;
			return offset;
		}

		internal static void SortItems<TList, TComparer>(TList items, TComparer comparer, char first, char second) where TList : ArrayList where TComparer : IComparer
		{
			// Sorts only when the two characters XOR to 31; otherwise the list is left unchanged.
			if ((second ^ first) - 31 == 0)
			{
				items.Sort(comparer);
			}
		}

		internal int Level = 5;

		internal byte[] Payload = new byte[0];

		internal bool IsEnabled = true;

		internal bool IsVisible = true;

		internal int LastState;

		internal int CurrentByte;

		internal int BlockLength;

		internal bool IsZero;

		internal bool IsSet;

		internal bool IsDone;

		internal bool Reserved;
	}
}
