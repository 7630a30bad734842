/*
 * Encodes and decodes HTTP/2 HEADERS frames and the HPACK header-block format they carry,
 * including prefix integers, string literals and field representations. Serialize encodes the
 * fields held in the HpackContext against its table, wraps them with optional padding and priority
 * data, and hands the payload to the base frame. Deserialize reverses this into the frame's own
 * header list. Frames built with the same HpackContext share its table, and decoding adds entries
 * to it, so blocks must be decoded in the order they arrive; PushPromiseFrame reuses DecodeHeaders
 * on that same table.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// HEADERS frame (Type = 0x01)
	/// </summary>
	internal sealed class HeadersFrame : Frame
	{

		public const int EndStreamFlag = 1;

		public const int EndHeadersFlag = 4;

		public const int PaddedFlag = 8;

		public const int PriorityFlag = 32;//refer rfc7540 6.2.

		/// <summary>
		/// These are first-byte patterns of HPACK field representations: 1xxxxxxx is indexed,
		/// 01xxxxxx is a literal with incremental indexing, 0001xxxx is never indexed and 0000xxxx
		/// is without indexing; HeaderPrefixMask selects the top four bits.
		/// </summary>
		public const int IndexedHeaderFlag = 128;

		public const int IndexedHeaderBit = 128;

		public const int LiteralIndexedFlag = 64;

		public const int NeverIndexedFlag = 16;

		public const int HeaderPrefixMask = 240;

		public const int NoIndexPrefix = 0;

		private int padLength;

		private int weight;

		private int streamDependency;

		private HpackContext context;

		public void SetUseHuffman(bool value)
		{
			useHuffman = value;
		}

		public new void SetFrameType(int value)
		{
			this.padLength = value;
		}

		public void SetWeight(int value)
		{
			weight = value;
		}

		public void SetStreamDependency(int value)
		{
			streamDependency = value;
		}

		public bool GetUseHuffman()
		{
			return useHuffman;
		}

		public int GetPadLength()
		{
			return this.padLength;
		}

		public int GetWeight()
		{
			return weight;
		}

		public int GetStreamDependency()
		{
			return streamDependency;
		}

		public ObjectList3 GetHeaders()
		{
			return headers;
		}

		public bool HasEndStream()
		{
			return (base.GetFlags() & HeadersFrame.EndStreamFlag) == HeadersFrame.EndStreamFlag;
		}

		public bool HasEndHeaders()
		{
			return (base.GetFlags() & HeadersFrame.EndHeadersFlag) == HeadersFrame.EndHeadersFlag;
		}

		public new bool GetFrameType()
		{
			return (base.GetFlags() & HeadersFrame.PriorityFlag) == HeadersFrame.PriorityFlag;
		}

		public void SetEndStream()
		{
			base.SetFlags(base.GetFlags() | HeadersFrame.EndStreamFlag);
		}

		public new void GetFlags()
		{
			base.SetFlags(base.GetFlags() | HeadersFrame.EndHeadersFlag);
		}

		public void SetPriority()
		{
			base.SetFlags(base.GetFlags() | HeadersFrame.PriorityFlag);
		}

		private bool useHuffman = true;

		private ObjectList3 headers = new ObjectList3();

		public HeadersFrame(HpackContext value)
		{
			context = value;
		}

		public static bool IsConnectionSpecificHeader(string name)
		{
			for (int i = 0; i < connectionSpecificHeaders.Length; i++)
			{
				if (StringHelper.EqualsIgnoreCase(name, connectionSpecificHeaders[i]))
				{
					return true;
				}
			}
			return false;
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			// The pad-length byte leads the payload and sets PADDED; matching zero bytes are
			// appended after the header block.
			if (this.padLength > 0)
			{
				buffer.WriteUInt8(this.padLength);
				base.SetFlags(base.GetFlags() | HeadersFrame.PaddedFlag);
			}
			// GetFrameType here tests the PRIORITY flag; when it is set, a 4-byte stream
			// dependency and a 1-byte weight precede the header block.
			if (GetFrameType())
			{
				buffer.WriteInt32(streamDependency);
				buffer.WriteUInt8(weight);
			}

			buffer.WriteBytes(EncodeHeaders(useHuffman, context.Headers, context.Table));
			if (this.padLength > 0)
			{
				buffer.WriteBytes(new byte[this.padLength]);//padding data 0x00
			}

			base.SetFrameType(1);
			SetPayload(buffer.ToArray());//Headers

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);

			ByteReader reader = new ByteReader(GetPayload());

			if ((base.GetFlags() & HeadersFrame.PaddedFlag) == HeadersFrame.PaddedFlag)
			{
				this.padLength = ((reader.ReadByte() & 0x00FF));
				// A pad length equal to or above the whole payload leaves no room for the block
				// and is rejected as a protocol error.
				if (this.padLength >= this.GetPayloadLength())
				{
					throw new MailException(1, "PROTOCOL_ERROR: Received HeadersFrame has padLength greater than dataLength");
				}
			}
			if (GetFrameType())
			{
				streamDependency = reader.ReadInt32();
				weight = (reader.ReadByte() & 0x00FF);
			}

			byte[] block = reader.ReadRemaining();
			// Stops before the trailing padLength bytes so padding is never parsed as fields.
			headers = DecodeHeaders(block, 0, block.Length - this.padLength, context.Table);

		}

		public static byte[] EncodeInteger(int value, int prefixBits)
		{
			MemoryStreamBuffer output = new MemoryStreamBuffer();
			// An HPACK prefix integer: values below 2^N-1 fit in the prefix. Larger ones fill the
			// prefix with ones, then write the rest in 7-bit groups, low group first, with bit 7
			// marking continuation. For example, 1337 with N=5 gives 31, then 1306 yields 0x9A
			// (26+128), then 10, so the bytes are 1F 9A 0A; 31 itself gives 1F 00. Only the low N
			// bits of byte 0 are filled, and callers OR in the flag bits.
			int limit = (1 << prefixBits) - 1;
			if (value < limit)
			{
				output.WriteByte((byte)(value & 0xFF));
			}
			else
			{
				output.WriteByte((byte)(limit & 0xFF));
				value -= limit;
				while (value >= 128)
				{
					output.WriteByte((byte)(value % 128 + 128 & 0xFF));
					value /= 128;
				}
				output.WriteByte((byte)(value & 0xFF));
			}
			return output.GetBytes();
		}

		public static int DecodeInteger(ByteReader reader, int prefixBits)
		{
			int limit = (1 << prefixBits) - 1;
			int value = (reader.ReadByte() & 0x00FF) & limit;
			if (value < limit)
			{
				return value;
			}
			// Adds 7-bit groups at rising shifts until a byte has bit 7 clear, so 1F 9A 0A with
			// N=5 gives 31+26+10*128 = 1337. The check rejects groups beyond shift 28 or any group
			// that would push the sum past int.MaxValue.
			int shift = 0;
			int octet;
			do
			{
				octet = reader.ReadByte() & 0x00FF;
				int part = octet & 0x7F;
				if (shift > 28 || part > ((int.MaxValue - value) >> shift))
				{
					throw new MailException(1, "COMPRESSION_ERROR: Received header block has an integer that exceeds the supported range");
				}
				value += part << shift;
				shift += 7;
			} while ((octet & 128) == 128);
			return value;
		}

		public static byte[] EncodeHeaders(bool huffman, ObjectList3 fields, HeaderTable table)
		{
			ByteReader buffer = new ByteReader();
			for (int i = 0; i < fields.Size(); i++)
			{
				// Names are lowercased before lookup and encoding, so table matches use the
				// lowercase form.
				string name = ((HeaderField)fields.Get(i)).GetName().ToLower();
				string value = ((HeaderField)fields.Get(i)).GetValue();
				int index = table.IndexOf(new HeaderField(name, value));
				// On a full name and value match, only the table index is emitted, with a 7-bit
				// prefix and bit 7 set.
				if (index != -1)
				{
					//Indexed Header Field Representation
					byte[] indexBytes = EncodeInteger(index, 7);
					indexBytes[0] |= 128;
					buffer.WriteBytes(indexBytes);
				}
				else
				{
					// On a name-only match, the name is written as a 6-bit-prefix index under
					// 0x40, and the value follows as a string below.
					index = table.IndexOfName(name);
					if (index != -1)
					{
						//Literal Header Field with Incremental Indexing -- Indexed Name
						byte[] nameIndexBytes = EncodeInteger(index, 6);
						nameIndexBytes[0] |= 0x40;
						buffer.WriteBytes(nameIndexBytes);
					}
					else
					{
						//Literal Header Field with Incremental Indexing -- New Name
						buffer.WriteByte((byte)0x40);
						// Huffman strings carry their encoded byte count with the H bit 0x80 set;
						// plain strings carry the string's Length with H clear.
						if (huffman)
						{
							byte[] encoded = HuffmanCodec.Encode(name);
							int encodedLength = encoded.Length;
							byte[] lengthBytes = EncodeInteger(encodedLength, 7);
							lengthBytes[0] |= 128;
							buffer.WriteBytes(lengthBytes);
							buffer.WriteBytes(encoded, 0, encodedLength);
						}
						else
						{
							byte[] lengthBytes = EncodeInteger(name.Length, 7);
							buffer.WriteBytes(lengthBytes);
							buffer.WriteBytes(StringUtilities.ToBytes(name));
						}
					}
					if (huffman)
					{
						byte[] encoded = HuffmanCodec.Encode(value);
						int encodedLength = encoded.Length;
						byte[] lengthBytes = EncodeInteger(encodedLength, 7);
						lengthBytes[0] |= 128;
						buffer.WriteBytes(lengthBytes);
						buffer.WriteBytes(encoded, 0, encodedLength);
					}
					else
					{
						byte[] lengthBytes = EncodeInteger(value.Length, 7);
						buffer.WriteBytes(lengthBytes);
						buffer.WriteBytes(StringUtilities.ToBytes(value));
					}
				}
			}
			return buffer.ToArray();
		}

		static string ReadString(ByteReader reader)
		{
			// Peeks at the H bit before DecodeInteger consumes the byte, because its 7-bit mask
			// discards that bit.
			bool huffman = ((reader.PeekByte(reader.GetPosition()) & 128) == 128);
			int length = DecodeInteger(reader, 7);
			if (huffman)
			{
				return HuffmanCodec.Decode(reader.ReadBytes(length));
			}
			return StringUtilities.ToText(reader.ReadBytes(length));
		}

		public static ObjectList3 DecodeHeaders(byte[] block, int offset, int end, HeaderTable table)
		{
			ObjectList3 result = new ObjectList3();

			ByteReader reader = new ByteReader(block);
			while ((reader.GetPosition() + offset < end))
			{

				int index = 0;//Index
				string name = "";
				string value = "";

				int first = reader.PeekByte(reader.GetPosition());

				// An indexed field takes both name and value from the table entry and leaves the
				// table unchanged.
				if ((first & 128) == 128)
				{

					//refer rfc7541 6.
					index = DecodeInteger(reader, 7);

					name = table.Get(index).GetName();
					value = table.Get(index).GetValue();

				}
				else if ((first & 0x40) == 0x40)
				{

					// A first byte of exactly 0x40 means index 0, so the byte is consumed and a
					// literal name string follows; otherwise the low 6 bits index the name. Only
					// this representation adds an entry to the table.
					if (first != 0x40)
					{
						index = DecodeInteger(reader, 6);
						name = table.Get(index).GetName();
					}
					else
					{
						reader.ReadByte();
						name = ReadString(reader);
					}
					value = ReadString(reader);

					table.Add(name, value);

				}
				else if ((first & 0xE0) == 0x20)
				{
					//Dynamic Table Size Update, refer rfc7541 6.3.
					DecodeInteger(reader, 5);
					// The new table size is read and dropped, and no field is produced. This test
					// must come before the 0x10 test, since a byte such as 0x30 also has bit 0x10
					// set.
					continue;
				}
				else if ((first & 0x10) == 0x10)
				{

					// A never-indexed literal has the same layout as the 0x40 case but with a
					// 4-bit prefix, and the table is left unchanged.
					if (first != 0x10)
					{
						index = DecodeInteger(reader, 4);
						name = table.Get(index).GetName();
					}
					else
					{
						reader.ReadByte();
						name = ReadString(reader);
					}
					value = ReadString(reader);

				}
				else if ((first & 0xF0) == 0x00)
				{

					// By this point the top four bits are always zero: this is a literal without
					// indexing, with a 4-bit prefix and no table change.
					if (first != 0x00)
					{
						index = DecodeInteger(reader, 4);
						name = table.Get(index).GetName();
					}
					else
					{
						reader.ReadByte();
						name = ReadString(reader);
					}
					value = ReadString(reader);
				}

				result.Add(new HeaderField(name, value));
			}



			return result;

		}

		private static string[] connectionSpecificHeaders = { "connection", "keep-alive", "proxy-connection", "te", "transfer-encoding", "upgrade" };




	}
}
