/*
 * Parses incoming records for a handshake session. ProcessRecord takes a raw record and may pass
 * it through ReadMessage once the first segment's read cipher is ready. It then settles on a
 * protocol version and routes the record by its content-type byte to ReleaseContext,
 * HandleIncoming, ReadChunk2, CompactBuffer or ReadHeader. ReadRecord checks each typed entry of a
 * block, and MeasureRecord adds up the byte sizes of a record's fields. The state it shares with
 * the rest of the class is context, pendingBuffer, closing and isCompressed.
 */
namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// Reads a block into parallel lists of entry types and values, checks every entry by its
		/// type code, and returns the byte count that ReadBlock reports.
		/// </summary>
		private int ReadRecord(ByteBuffer3 buffer)
		{
			ItemList types = new ItemList();
			ItemList values = new ItemList();
			int length = this.ReadBlock(buffer, 2, 2, 2, types, values);
			for (int index = 0; index < types.CountItems(); index++)
			{
				int type = (int)types.GetValueAt(index);
				switch (type)
				{
				case 0:
				{
					byte[] data = (byte[])values.GetValueAt(index);
					// An empty type-0 entry is skipped without parsing.
					if (data.Length > 0)
					{
						ByteBuffer3 nameBuffer = new ByteBuffer3(data);
						int listLength = nameBuffer.ReadInt16();
						int nameType = nameBuffer.ReadByte();
						int nameLength = nameBuffer.ReadInt16();
						object name = nameBuffer.ReadByteArray(nameLength);
					}
					break;
				}
				case 1:
					this.ThrowProtocolError(47, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.yuirte), 6, 1094144725));
					break;
				case 10:
				{
					byte[] data = (byte[])values.GetValueAt(index);
					ByteBuffer3 groupBuffer = new ByteBuffer3(data);
					ItemList groups = new ItemList();
					// ReadSegment must consume exactly the entry's bytes. For example, 10 bytes of
					// data with 8 read raises error 50.
					int read = this.ReadSegment(groupBuffer, 2, 2, groups);
					if (read != data.Length)
					{
						this.ThrowProtocolError(50, MelmeTro.core.ConnectionOption.DecodeString(4, 1116060963, 1));
					}
					break;
				}
				// Types 11 and 13 are accepted with no further action.
				case 11:
				case 13:
					break;
				case 14:
					this.ThrowProtocolError(47, TDS.Core.TDS_Token.DecodeCachedString(typeof(AesDecryptTransform), 5, 1094144743));
					break;
				case 15:
					this.ThrowProtocolError(47, ResponseParser.DecodeStringFromTable(2, 851910124, 'æ'));
					break;
				case 16:
					this.ThrowProtocolError(47, MelmeTro.core.MIMEPart.DecodeString(null, 3, 'y', 278946591));
					break;
				case 19:
					this.ThrowProtocolError(47, MelmeTro.core.ConnectionOption.DecodeString(11, 1116073803, 8));
					break;
				case 42:
					this.ThrowProtocolError(47, StringResolver.DecodeString(9L, null, 994088930, 8));
					break;
				// Any type not listed here raises error 47, and the type number is joined into the
				// message.
				default:
					this.ThrowProtocolError(47, MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(TDS.Core.TDS_Token.DecodeCachedString(typeof(CommandContext), 0, 1094144644), (object)type, 's', 33));
					break;
				}
			}
			this.context.Width = 31;
			return length;
		}

		/// <summary>
		/// Reads the fields in order and adds up their sizes. With an id length of 32 and a data
		/// length of 0, the size is 4+4+1+32+2+0 = 43, plus the block length.
		/// </summary>
		private int MeasureRecord(ByteBuffer3 buffer)
		{
			int size = 0;
			int first = buffer.ReadInt32();
			size += 4;
			int second = buffer.ReadInt32();
			size += 4;
			int idLength = buffer.ReadByte();
			size++;
			object id = buffer.ReadByteArray(idLength);
			size += idLength;
			int dataLength = buffer.ReadInt16();
			size += 2;
			byte[] data = (byte[])buffer.ReadByteArray(dataLength);
			size += data.Length;
			ItemList types = new ItemList();
			ItemList values = new ItemList();
			size += this.ReadBlock(buffer, 2, 2, 2, types, values);
			return size;
		}

		private void ProcessRecord(ByteBuffer3 buffer)
		{
			ByteBuffer3 record = buffer;
			ByteBuffer3 copy = new ByteBuffer3();
			// When Width is 20, the whole buffer goes to DecodeBytes and no routing happens.
			if (this.context.Width == 20)
			{
				this.DecodeBytes(record.GetBuffer(), 0, record.GetLength());
				return;
			}
			byte contentType = record.GetByte(0);
			if (this.context.FirstSegment != null && this.context.FirstSegment.IsReadCipherReady())
			{
				// With isCompressed set, only content type 23 goes through ReadMessage.
				if (!this.isCompressed || contentType == 23)
				{
					// While closing, a copy of the raw bytes is kept before ReadMessage replaces
					// record, so that ProcessPair can see both.
					if (this.closing)
					{
						copy.WriteBytes(buffer.ToArray());
					}
					record = this.ReadMessage(record);
				}
			}
			int version;
			if (this.context.FirstSegment != null)
			{
				version = this.context.FirstSegment.ProtocolVersion;
			}
			else if (this.context.LastSegment != null)
			{
				version = this.context.LastSegment.ProtocolVersion;
			}
			else
			{
				version = this.SelectProtocolVersion();
			}
			int length = 0;
			// A pending buffer is joined to the record's bytes after its 5-byte header and handled
			// as type 22. It is then cleared so the next record parses its own header.
			if (this.pendingBuffer != null)
			{
				byte[] combined = (byte[])CipherTables.ConcatBytes(this.pendingBuffer, record.GetTail(5));
				record = new ByteBuffer3(combined);
				contentType = 22;
				length = combined.Length;
				this.pendingBuffer = null;
			}
			else
			{
				contentType = record.ReadByte();
				version = record.ReadInt16();
				length = record.ReadInt16();
			}
			if (this.closing)
			{
				this.ProcessPair(record, copy.GetLength() > 0 ? copy : null, false);
			}
			switch (contentType)
			{
			case 20:
				this.ReleaseContext();
				break;
			case 21:
				this.HandleIncoming(record);
				break;
			case 22:
				this.ReadChunk2(record, length);
				break;
			case 23:
				this.CompactBuffer(record, length);
				break;
			// Unknown content types are allowed only when Width is 2, and then the original buffer
			// is parsed again by ReadHeader.
			default:
				if (this.context.Width != 2)
				{
					throw new AppException(278, nsoftware.IPWorks.ECertMgr.DecodeString(13, 2, 675224332));
				}
				this.ReadHeader(buffer);
				break;
			}
		}

		private void ReadHeader(ByteBuffer3 buffer)
		{
			buffer.Rewind();
			// The mask clears the top bit of the 16-bit length, so 0x8010 gives 16.
			int length = buffer.ReadInt16() & 32767;
			byte type = buffer.ReadByte();
			if (type != 1)
			{
				throw new AppException(278, nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675224402));
			}
			this.outputBuffer = new ByteBuffer3();
			this.WriteBytes(type, buffer, 2, length);
			this.NegotiateSecureLogin(buffer);
		}

		private void WriteBytes(byte type, ByteBuffer3 buffer, int offset, int count)
		{
			// A type of 0 writes nothing.
			if (type != 0)
			{
				this.outputBuffer.WriteRange(buffer.GetBuffer(), offset, count);
			}
		}

		/// <summary>
		/// Returns a copy whose last 8 bytes are XORed with value, lowest byte last. For example, a
		/// value of 1 flips only the lowest bit of the final byte.
		/// </summary>
		internal byte[] XorWithValue(byte[] data, long value)
		{
			byte[] result = (byte[])StringDecoder.CloneBytes(data);
			for (int i = 0; i < 8; i++)
			{
				result[result.Length - i - 1] ^= (byte)(value >> i * 8 & 255L);
			}
			return result;
		}
	}
}
