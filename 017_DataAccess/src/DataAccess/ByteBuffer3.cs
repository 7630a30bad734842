/*
 * Keeps a growable byte array with a read/write cursor: writes append at Position and extend both
 * the array and Length, while reads consume from Position and are bounded by Length. Multi-byte
 * integers go through a StorageBackend chosen by the virtual CreateStorage during construction, so
 * a subclass fixes the byte layout for every integer call. Strings are written either
 * zero-terminated or with a 4-byte length prefix, and each form has a matching read.
 */
namespace DataAccess
{
	internal class ByteBuffer3
	{
		internal int Marker = 0;

		protected internal byte[] Data = DataChannelBase.EmptyBytes; // The actual byte data.
		/// <summary>
		/// Data may be longer than Length, as after the capacity constructor; only the first Length
		/// bytes are content.
		/// </summary>
		protected internal int Length = 0; // The number of valid bytes.
		protected internal StorageBackend Storage = null; // The byte packer
		protected internal int Position = 0; // The current byte offset into the buffer.

		internal ByteBuffer3()
		{
			// CreateStorage is virtual and called from here, so a subclass override runs before
			// the subclass constructor body.
			Storage = CreateStorage();
		}

		internal ByteBuffer3(byte[] data, int offset, int count) : this()
		{
			CopyFrom(data, offset, count);
		}

		internal ByteBuffer3(byte[] data) : this(data, 0, data.Length)
		{
		}

		internal ByteBuffer3(int capacity) : this(new byte[capacity])
		{
			// The delegated constructor sets Length to capacity; resetting it leaves a zeroed,
			// preallocated but empty buffer.
			Length = 0;
		}

		protected internal virtual StorageBackend CreateStorage()
		{
			return new ManagedStorage();
		}

		public void Assign(byte[] value)
		{
			// Keeps the array reference itself, so later writes that fit without growing change
			// the caller's array.
			Data = value;
			Length = value.Length;
		}

		public void CopyFrom(byte[] src, int offset, int count)
		{
			// A full-range request passes src straight to Assign; other ranges go through
			// SliceBytes.
			if (offset == 0 && count == src.Length)
			{
				Assign(src);
			}
			else
			{
				Assign(StringDecoder.SliceBytes(src, offset, count));
			}
		}

		public byte GetByte(int ofs)
		{
			return Data[ofs];
		}

		public void WriteInt16At(int ofs, long v)
		{
			// The *At methods work at a fixed offset: they neither move Position, change Length
			// nor grow Data.
			Storage.StoreValue(v, Data, ofs, 2);
		}

		public int ReadInt16At(int ofs)
		{
			// Narrowing through short makes bit 15 the sign: a LoadValue result of 65535 reads
			// back as -1.
			return (short)Storage.LoadValue(Data, ofs, 2);
		}

		public void WriteInt32At(int ofs, long v)
		{
			Storage.StoreValue(v, Data, ofs, 4);
		}

		public int ReadInt32At(int ofs)
		{
			return (int)Storage.LoadValue(Data, ofs, 4);
		}

		public void WriteInt24At(int ofs, int v)
		{
			Storage.StoreValue(v, Data, ofs, 3);
		}

		public int ReadInt24At(int ofs)
		{
			return (int)Storage.LoadValue(Data, ofs, 3);
		}

		public byte[] CopyRange(int offset, int count)
		{
			return StringDecoder.SliceBytes(Data, offset, count);
		}

		public virtual int GetLength()
		{
			return Length;
		}

		public virtual void CopyOut(int srcofs, int count, byte[] dst, int dstofs)
		{
			// The count copied is what ComputeSlot returns, first against the source bytes after
			// srcofs, then against the room after dstofs; Position is untouched.
			count = TableBuilder.ComputeSlot(Length - srcofs, count, 666, '˻');
			count = TableBuilder.ComputeSlot(dst.Length - dstofs, count, 851, '̲');
			TimeHelper.CopyBlock(Data, srcofs, dst, dstofs, count);
		}

		public int GetPosition()
		{
			return Position;
		}

		public void SetPosition(int value)
		{
			Position = value;
		}

		public void Reset()
		{
			Data = DataChannelBase.EmptyBytes;
			Position = (Length = 0);
		}

		public void Rewind()
		{
			Position = 0;
		}

		public int GetRemaining()
		{
			// Uses the virtual GetLength, so a subclass override also changes what remains.
			return GetLength() - GetPosition();
		}

		public virtual byte[] ToArray()
		{
			// When Data is exactly the content it is returned itself; otherwise the first Length
			// bytes, e.g. a 16-byte capacity buffer holding 4 written bytes yields a 4-byte slice.
			if (Length != Data.Length)
			{
				return StringDecoder.SliceBytes(Data, 0, Length);
			}
			return Data;
		}

		public byte[] GetBuffer()
		{
			return Data;
		}

		public byte[] GetTail(int startOffset)
		{
			return StringDecoder.SliceBytes(Data, startOffset, Length - startOffset);
		}

		protected internal void EnsureCapacity(int count)
		{
			// Grows to exactly Position + count and carries over only the first Position bytes;
			// e.g. Data.Length 8, Position 6, count 4 gives a 10-byte array.
			int missing = Position + count - Data.Length;
			if (missing > 0)
			{
				byte[] grown = new byte[Data.Length + missing];
				TimeHelper.CopyBlock(Data, 0, grown, 0, Position);
				Data = grown;
			}
		}

		public void WriteBytes(byte[] src)
		{
			WriteRange(src, 0, src.Length);
		}

		public void WriteRange(byte[] src, int offset, int count)
		{
			EnsureCapacity(count);
			TimeHelper.CopyBlock(src, offset, Data, Position, count);
			Position += count;
			Length += count;
		}

		public void WriteCString(string value)
		{
			byte[] bytes = StringDecoder.EncodeDefault(value);
			int count = 0;
			// The string is cut at the first zero byte of its encoding; a terminator is appended
			// only when the encoding holds none.
			while (count < bytes.Length && bytes[count] != 0)
			{
				count++;
			}
			WriteRange(bytes, 0, count);
			if (count == bytes.Length)
			{
				WriteInt8(0);
			}
		}

		public void WriteBool(bool value)
		{
			WriteByte((byte)(value ? 1 : 0));
		}

		public void WriteInt8(int value)
		{
			WriteByte((byte)value);
		}

		public void WriteByte(byte value)
		{
			EnsureCapacity(1);
			Data[Position++] = value;
			Length++;
		}

		public void WriteInt16(int value)
		{
			WriteValue(value, 2);
		}

		public void WriteShort(short value)
		{
			WriteValue(value, 2);
		}

		public void WriteInt24(int value)
		{
			WriteValue(value, 3);
		}

		public void WriteInt32(int value)
		{
			WriteValue(value, 4);
		}

		public void WriteLong32(long value)
		{
			// Stores the long with a 4-byte width, the same as WriteInt32.
			WriteValue(value, 4);
		}

		public void WriteInt64(long value)
		{
			WriteValue(value, 8);
		}

		private void WriteValue(long value, int size)
		{
			EnsureCapacity(size);
			Storage.StoreValue(value, Data, Position, size);
			Position += size;
			Length += size;
		}

		public void WriteStrings(string value, string encoding)
		{
			WriteBlob(StringDecoder.EncodeWithCharset(value, encoding));
		}

		public void WriteString(string value)
		{
			WriteBlob(StringDecoder.EncodeDefault(value));
		}

		public virtual void WriteBlob(byte[] value)
		{
			WriteSegment(value, 0, value.Length);
		}

		public void WriteSegment(byte[] src, int offset, int count)
		{
			// Reserves the 4-byte length prefix and the payload together, so a 10-byte blob adds
			// 14 bytes with at most one growth.
			EnsureCapacity(count + 4);
			WriteInt32(count);
			WriteRange(src, offset, count);
		}

		public void WriteZeroes(int count)
		{
			EnsureCapacity(count);
			CryptoHelpers.FillBytes(Data, Position, count);
			Position += count;
			Length += count;
		}

		protected internal void CheckAvailable(int count)
		{
			// E.g. Position 6, Length 8, count 4: 10 > 8, so the read throws instead of returning
			// fewer bytes.
			if (Position + count > Length)
			{
				throw new AppException(0, MelmeTro.core.ConnectionOption.DecodeString(count, 1116050893, 3));
			}
		}

		public int ReadBytes(byte[] dst, int offset, int count)
		{
			// Position advances by the count ComputeSlot returns from the bytes left and the
			// request, and that count is returned, not the requested one.
			count = TableBuilder.ComputeSlot(Length - Position, count, 330, 'ī');
			TimeHelper.CopyBlock(Data, Position, dst, offset, count);
			Position += count;
			return count;
		}

		public byte[] ReadByteArray(int count)
		{
			CheckAvailable(count);
			byte[] result = new byte[count];
			ReadBytes(result, 0, count);
			return result;
		}

		public byte[] ReadRemaining()
		{
			return ReadByteArray(Length - Position);
		}

		public string ReadString()
		{
			// Scans from Position to the first zero byte or Length; Position then moves one past
			// end, skipping the terminator: bytes x, y, 0 give a 2-byte decode and Position 3.
			int end = Position;
			while (end < Length && Data[end] != 0)
			{
				end++;
			}
			if (end > Length)
			{
				throw new AppException(0, ReturnValueCommand.DecodeTableEntry(1079440467, 9, 5, 5L) as string);
			}
			string result = StringDecoder.DecodeSegment(Data, Position, end - Position);
			Position = end + 1;
			return result;
		}

		public bool ReadBool()
		{
			return ReadByte() != 0;
		}

		public byte ReadByte()
		{
			CheckAvailable(1);
			return Data[Position++];
		}

		public long ReadInteger(int size)
		{
			CheckAvailable(size);
			// Byte order follows the Storage backend, the same one WriteValue uses.
			long result = Storage.LoadValue(Data, Position, size);
			Position += size;
			return result;
		}

		public short ReadInt16()
		{
			return (short)ReadInteger(2);
		}

		public int ReadInt24()
		{
			return (int)ReadInteger(3);
		}

		public int ReadInt32()
		{
			return (int)ReadInteger(4);
		}

		public long ReadInt64()
		{
			return ReadInteger(8);
		}

		public string ReadEncodedString(string encoding)
		{
			return StringDecoder.DecodeWithCharset(ReadPrefixedBytes(), encoding);
		}

		public string ReadText()
		{
			return StringDecoder.DecodeDefault(ReadPrefixedBytes());
		}

		public virtual byte[] ReadPrefixedBytes()
		{
			// Pairs with WriteSegment: a 4-byte count, then that many bytes; a count beyond what
			// remains throws in CheckAvailable.
			return ReadByteArray(ReadInt32());
		}

		public virtual byte[] ReadBitField()
		{
			// The prefix counts bits, rounded up to whole bytes: 13 bits read 2 bytes, 0 bits read
			// none.
			return ReadByteArray((ReadInt32() + 7) / 8);
		}
	}
}
