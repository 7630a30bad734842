/*
 * Builds and parses one packet whose payload carries a header block of name/value pairs, using
 * HPACK-style prefix integers and a shared lookup table that both sides extend as they go.
 * Serialize lays out an optional pad-length byte, optional priority fields, the block built by
 * BuildParameterBlock and zero padding, then hands the payload to the base class. Deserialize
 * reverses this layout and passes the bytes between the prefix and the padding to ParseResultRows.
 * Flag bits read through GetFlags decide which optional fields are present, so a flag must be set
 * before Serialize or read before parsing.
 */
using System;

namespace DataAccess
{
	internal sealed class WirePacket : PayloadState
	{
		/// <summary>
		/// Filled by the static constructor with six decoded names; IsKnownName compares against
		/// them without regard to case.
		/// </summary>
		private static string[] KnownNames;

		/// <summary>
		/// Pad byte count; only Deserialize sets it to a nonzero value, and Serialize then writes
		/// that many zero bytes.
		/// </summary>
		private int paddingLength;

		private PacketWriter writer;

		private StateHolder.ProcessState state;

		/// <summary>
		/// The value is passed to BuildParameterBlock as its encoding switch; the constructor
		/// starts it as true.
		/// </summary>
		public void SetEnabled(bool a)
		{
			this.isDirty = a;
		}

		public ItemList GetItems()
		{
			return this.state.Items;
		}

		public bool IsComplete()
		{
			return (this.GetFlags() & 1) == 1;
		}

		public bool IsCancelled()
		{
			return (this.GetFlags() & 4) == 4;
		}

		public bool IsTruncated()
		{
			return (this.GetFlags() & 32) == 32;
		}

		public void MarkComplete()
		{
			base.SetFlags(this.GetFlags() | 1);
		}

		/// <summary>
		/// This ORs in bit 4, the same bit IsCancelled tests, so afterwards IsCancelled returns
		/// true.
		/// </summary>
		public void ResetFlags()
		{
			int num = this.GetFlags();
			int value = 4;
			base.SetFlags(num | value);
		}

		public WirePacket(PacketWriter writer)
		{
			this.state = new StateHolder.ProcessState();
			this.isDirty = true;
			this.paddingLength = 0;
			this.state.Weight = 0;
			this.state.StreamDependency = 0;
			this.state.Items = new ItemList();
			this.writer = writer;
		}

		public static bool IsKnownName(string name)
		{
			for (int num = 0; num < WirePacket.KnownNames.Length; num++)
			{
				if (StringDecoder.EqualsIgnoreCase(name, WirePacket.KnownNames[num]))
				{
					return true;
				}
			}
			return false;
		}

		public override byte[] Serialize()
		{
			ByteBuffer3 buffer = new ByteBuffer3();
			// A pad length above zero sets bit 8 so the reader knows to expect the pad-length
			// byte.
			if (this.paddingLength > 0)
			{
				buffer.WriteInt8(this.paddingLength);
				base.SetFlags(this.GetFlags() | 8);
			}
			// Bit 32 adds a four-byte dependency and a one-byte weight before the header block,
			// matching the read order in Deserialize.
			if (this.IsTruncated())
			{
				buffer.WriteInt32(this.state.StreamDependency);
				buffer.WriteInt8(this.state.Weight);
			}
			buffer.WriteBytes(BuildParameterBlock(this.isDirty, this.writer.Results, this.writer.GetSource().GetEncoderTable(), this.writer.GetSource().GetSensitiveNames()));
			if (this.paddingLength > 0)
			{
				buffer.WriteBytes(new byte[this.paddingLength]);
			}
			this.SetKind(1);
			this.SetPayload(buffer.ToArray());
			return base.Serialize();
		}

		public override void Deserialize(byte[] A_1)
		{
			base.Deserialize(A_1);
			ByteBuffer3 buffer = new ByteBuffer3(this.GetPayload());
			// The pad length must be smaller than GetCount(); otherwise an AppException is thrown
			// before any rows are parsed.
			if ((this.GetFlags() & 8) == 8)
			{
				this.paddingLength = buffer.ReadByte() & 255;
				if (this.paddingLength >= this.GetCount())
				{
					throw new AppException(1, TDS.Core.TDS_Token.DecodeCachedString(typeof(CacheNode), 7, 1094135157));
				}
			}
			if (this.IsTruncated())
			{
				this.state.StreamDependency = buffer.ReadInt32();
				this.state.Weight = buffer.ReadByte() & 255;
			}
			byte[] remaining = buffer.ReadRemaining();
			// The end bound drops the trailing padding so it is never parsed as header data.
			this.state.Items = ParseResultRows(remaining, 0, remaining.Length - this.paddingLength, this.writer.GetSource().GetDecoderTable());
		}

		/// <summary>
		/// Writes A_1 with an A_2-bit prefix. Example: A_1=1337, A_2=5 gives max 31, so the bytes
		/// are 31, then 1306%128+128=154, then 10. Callers set the high bits of the first byte
		/// after this returns.
		/// </summary>
		public static byte[] EncodeLength(int A_1, int A_2)
		{
			ByteWriter output = new ByteWriter();
			int num = (1 << A_2) - 1;
			if (A_1 < num)
			{
				output.WriteByte((byte)(A_1 & 255));
			}
			else
			{
				output.WriteByte((byte)(num & 255));
				A_1 -= num;
				while (A_1 >= 128)
				{
					output.WriteByte((byte)(A_1 % 128 + 128 & 255));
					A_1 /= 128;
				}
				output.WriteByte((byte)(A_1 & 255));
			}
			return output.ReadBytes();
		}

		public static int DecodeLength(ByteBuffer3 A_1, int A_2)
		{
			int max = (1 << A_2) - 1;
			// The mask keeps only the prefix bits, so flag bits the caller put in the same byte
			// are ignored.
			int value = A_1.ReadByte() & 255 & max;
			if (value >= max)
			{
				int shift = 0;
				int next;
				do
				{
					// After five continuation bytes the shift passes 28 and an OverflowException
					// is thrown; the checked addition also throws if the sum overflows.
					if (shift > 28)
					{
						throw new OverflowException();
					}
					next = A_1.ReadByte() & 255;
					value = checked(value + (next & 127) * (1 << shift));
					shift += 7;
				}
				while ((next & 128) == 128);
			}
			return value;
		}

		public static byte[] BuildParameterBlock(bool A_1, ItemList A_2, EntryTable2 A_3, string A_4)
		{
			string[] sensitiveNames;
			// An empty A_4 means no sensitive names; otherwise it is split into non-empty names.
			if (A_4.Length > 0)
			{
				sensitiveNames = StringDecoder.SplitStringNoEmpty(A_4, nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675265673), true);
			}
			else
			{
				sensitiveNames = new string[0];
			}
			ByteBuffer3 buffer = new ByteBuffer3();
			for (int i = 0; i < A_2.CountItems(); i++)
			{
				bool sensitive = false;
				string name = ((ConnectionAlias)A_2.GetValueAt(i)).GetLabel().ToLower();
				string value = ((ConnectionAlias)A_2.GetValueAt(i)).GetTitle();
				for (int k = 0; k < sensitiveNames.Length; k++)
				{
					if (StringDecoder.EqualsIgnoreCase(name, sensitiveNames[k]))
					{
						sensitive = true;
						break;
					}
				}
				// A full name/value match becomes a single indexed byte sequence with the high bit
				// set, and nothing else is written for that pair.
				int index = A_3.IndexOfEntry(new ConnectionAlias(name, value));
				if (index != -1)
				{
					byte[] indexed = EncodeLength(index, 7);
					indexed[0] |= 128;
					buffer.WriteBytes(indexed);
					continue;
				}
				index = A_3.IndexOfName(name);
				if (index != -1)
				{
					byte[] prefix;
					// Sensitive fields use a 4-bit prefix with the upper nibble clear, while other
					// fields use a 6-bit prefix marked with 64; only the latter are added to the
					// table below.
					if (sensitive)
					{
						prefix = EncodeLength(index, 4);
						prefix[0] &= 15;
					}
					else
					{
						prefix = EncodeLength(index, 6);
						prefix[0] |= 64;
					}
					buffer.WriteBytes(prefix);
				}
				else
				{
					if (sensitive)
					{
						buffer.WriteByte(0);
					}
					else
					{
						buffer.WriteByte(64);
					}
					// When A_1 is true, both strings go through TextCodec and their length byte
					// gets the high bit, which ReadString uses to pick the decoder.
					if (A_1)
					{
						byte[] encodedName = TextCodec.EncodeText(name);
						int nameLength = encodedName.Length;
						byte[] nameLengthBytes = EncodeLength(nameLength, 7);
						nameLengthBytes[0] |= 128;
						buffer.WriteBytes(nameLengthBytes);
						buffer.WriteRange(encodedName, 0, nameLength);
					}
					else
					{
						buffer.WriteBytes(EncodeLength(name.Length, 7));
						buffer.WriteBytes(StringDecoder.EncodeToBytesRaw(name));
					}
				}
				if (A_1)
				{
					byte[] encodedValue = TextCodec.EncodeText(value);
					int valueLength = encodedValue.Length;
					byte[] valueLengthBytes = EncodeLength(valueLength, 7);
					valueLengthBytes[0] |= 128;
					buffer.WriteBytes(valueLengthBytes);
					buffer.WriteRange(encodedValue, 0, valueLength);
				}
				else
				{
					buffer.WriteBytes(EncodeLength(value.Length, 7));
					buffer.WriteBytes(StringDecoder.EncodeToBytesRaw(value));
				}
				if (!sensitive)
				{
					// Adding each non-sensitive pair lets a repeated pair later in the same list
					// encode as an index.
					A_3.AddEntry(62, name, value);
				}
			}
			return buffer.ToArray();
		}

		private static string ReadString(ByteBuffer3 A_1)
		{
			// The high bit is peeked before DecodeLength consumes the byte, because it marks the
			// encoding rather than the length.
			bool encoded = (A_1.GetByte(A_1.GetPosition()) & 128) == 128;
			int length = DecodeLength(A_1, 7);
			if (encoded)
			{
				return TextCodec.DecodeBytes(A_1.ReadByteArray(length));
			}
			return StringDecoder.BytesToUtf8(A_1.ReadByteArray(length));
		}

		public static ItemList ParseResultRows(byte[] A_1, int A_2, int A_3, EntryTable2 A_4)
		{
			ItemList items = new ItemList();
			ByteBuffer3 buffer = new ByteBuffer3(A_1);
			while (buffer.GetPosition() + A_2 < A_3)
			{
				int index = 0;
				string name = ResponseParser.DecodeStringAlternate(0, 333513042, 'N');
				string value = ResponseParser.DecodeStringAlternate(4, 333513046, 'ñ');
				int first = buffer.GetByte(buffer.GetPosition());
				// The first byte's top bits choose the form: 128 is a table index, 64 a literal
				// added to the table, 32 a size update, and 16 or no bits a literal that is not
				// added.
				if ((first & 128) == 128)
				{
					index = DecodeLength(buffer, 7);
					name = A_4.GetEntry(index).GetLabel();
					value = A_4.GetEntry(index).GetTitle();
				}
				else if ((first & 64) == 64)
				{
					// A first byte of exactly 64, 16 or 0 has a zero index, meaning the name
					// follows as a literal string.
					if (first == 64)
					{
						buffer.ReadByte();
						name = ReadString(buffer);
					}
					else
					{
						index = DecodeLength(buffer, 6);
						name = A_4.GetEntry(index).GetLabel();
					}
					value = ReadString(buffer);
					A_4.AddEntry(62, name, value);
				}
				else if ((first & 32) == 32)
				{
					// A table size update carries no header; its 5-bit prefixed size is skipped.
					DecodeLength(buffer, 5);
					continue;
				}
				else if ((first & 16) == 16 || (first & 15) == first)
				{
					if (first == 16 || first == 0)
					{
						buffer.ReadByte();
						name = ReadString(buffer);
					}
					else
					{
						index = DecodeLength(buffer, 4);
						name = A_4.GetEntry(index).GetLabel();
					}
					value = ReadString(buffer);
				}
				items.Add(new ConnectionAlias(name, value));
			}
			return items;
		}

		static WirePacket()
		{
			// The resolver is registered before the decode calls below run.
			QueryNormalizer2.RegisterResourceResolver();
			string[] array = new string[6];
			array[0] = ResponseParser.DecodeStringFromTable(2, 851967321, '³');
			array[1] = DaemonDataSourceFactory.ResolveName('±', 8, 1485169158, typeof(MelmeTro.core.GeneralBatchOperationMgr));
			array[2] = ReturnValueCommand.DecodeTableEntry(1079440737, 0, 8, 1L);
			array[3] = ResponseParser.DecodeStringAlternate(1, 333549348, '2');
			array[4] = nsoftware.IPWorks.ECertMgr.DecodeString(1, 1, 675231855);
			array[5] = MelmeTro.Formatters.toitalic.DecodeString(991518664, '\u0012', 4);
			WirePacket.KnownNames = array;
		}
	}
}
