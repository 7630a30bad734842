/*
 * Writes a sequence of records into a single container stream. WriteRecord writes a header for
 * each record and picks how its bytes will be written. Write routes payload bytes through that
 * path while keeping a CRC and a byte count. WriteTrailer closes the record and queues it in
 * entries. Finish writes a directory of all queued records followed by closing markers. The open
 * record lives in state.Tables, and payloadLength tracks where the next header starts; after
 * Finish, entries is null, so WriteRecord throws and Finish returns at once.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class RecordWriter2 : EncryptingStream, IWriteBuffer
	{
		/// <summary>
		/// Created on the first active record and reused for later ones.
		/// </summary>
		private KeyMaterial3 keyMaterial;

		/// <summary>
		/// Kept after being written so WriteTrailer can add its 12 bytes to the stored size.
		/// </summary>
		internal byte[] nonce;

		/// <summary>
		/// Closed records in write order, read back by Finish.
		/// </summary>
		private MelmeTro.core.j2cs.JavaVector entries;

		private Crc32 crc;

		/// <summary>
		/// Input bytes accepted by Write for the open record, reset by WriteRecord.
		/// </summary>
		internal long totalBytes;

		/// <summary>
		/// Running position of the next record header; each record stores it as its stamp, and
		/// Finish uses it as the directory offset.
		/// </summary>
		internal long payloadLength;

		internal string name;

		/// <summary>
		/// Tables is the open record or null; Initialized selects 64-bit size fields and forces the
		/// extended block in Finish.
		/// </summary>
		private Md5Hasher.InitCache state;

		public void SetTag(string a)
		{
			base.label = a;
		}

		public void SetFlag(bool a)
		{
			this.state.Initialized = a;
		}

		/// <summary>
		/// Fills 12 random bytes, overwrites the tail with a check value, then encrypts each byte
		/// and feeds the plain byte into UpdateKeys. Example: d true, c = 0x1234 gives nonce[11] =
		/// 0x12; d false, b = 0xAABBCCDD gives nonce[10] = 0xBB and nonce[11] = 0xAA.
		/// </summary>
		private void InitEncryptionHeader(byte[] a, long b, int c, bool d)
		{
			base.cipher = new KeyStreamGenerator(a);
			this.nonce = new byte[12];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				random.GetBytes(this.nonce);
			}
			if (d)
			{
				this.nonce[11] = (byte)(c >> 8);
			}
			else
			{
				this.nonce[10] = (byte)(b >> 16);
				this.nonce[11] = (byte)(b >> 24);
			}
			for (int i = 0; i < 12; i++)
			{
				byte b2 = (byte)(this.nonce[i] ^ base.cipher.GenerateByte());
				base.cipher.UpdateKeys(this.nonce[i]);
				this.nonce[i] = b2;
			}
		}

		public RecordWriter2(IStreamSink a, ByteStreamBase b, string c)
			: base(a, b)
		{
			this.state = new Md5Hasher.InitCache();
			this.state.Initialized = false;
			base.label = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0087');
			this.keyMaterial = null;
			this.state.Tables = null;
			this.entries = new MelmeTro.core.j2cs.JavaVector();
			this.crc = new Crc32();
			this.totalBytes = 0L;
			this.payloadLength = 0L;
			this.name = c;
			if (b is ႼႷႨ)
			{
				((ႼႷႨ)b).ႰႨႳ(this);
			}
		}

		public void SetPayloadLength(long a)
		{
			this.payloadLength = a;
		}

		/// <summary>
		/// A priority other than -1 is returned as is. Otherwise flags are built up; for example, a
		/// loaded record, a non-empty name, page size 8 and retries 1 give 1 | 2048 | 6 = 2055.
		/// </summary>
		private int ComputeFlags(DataRecord a)
		{
			if (a.GetPriority() != -1)
			{
				return a.GetPriority();
			}
			int num = 0;
			if (a.GetIsLoaded())
			{
				num |= 1;
			}
			if (base.sink.IsReset())
			{
				num |= 8;
			}
			if (!ByteConverter.IsNullOrEmptyText(this.name))
			{
				num |= 2048;
			}
			// Retry values are mapped only for page sizes 8 and 9, and any other retry value adds
			// nothing.
			if (a.GetPageSize() == 8 || a.GetPageSize() == 9)
			{
				if (a.GetRetries() == 1)
				{
					num |= 6;
				}
				else if (a.GetRetries() == 2)
				{
					num |= 4;
				}
				else if (a.GetRetries() == 6)
				{
					num |= 2;
				}
			}
			return num;
		}

		public void FlushPending()
		{
			if (base.sink is ParserToken)
			{
				((ParserToken)base.sink).WriteString(ResponseParser.DecodeStringAlternate(0, 333552138, '¨'));
			}
		}

		public void WriteRecord(DataRecord a)
		{
			if (this.entries == null)
			{
				throw new ProtocolException(199, MelmeTro.core.ConnectionOption.DecodeString(10, 1116059471, 5));
			}
			int num = a.GetPageSize();
			// For page size 0 the stored size equals the input size, so the offset is set to the
			// count.
			if (num == 0)
			{
				a.SetOffset(a.GetCount());
			}
			// A record still open is closed first, so its trailer comes before this header.
			if (this.state.Tables != null)
			{
				this.WriteTrailer();
			}
			// The stamp is the position where this header begins.
			a.SetStamp(this.payloadLength);
			a.SetPageSize(num);
			this.WriteInt32(67324752);
			this.WriteInt16(a.GetCapacity());
			this.WriteInt16(this.ComputeFlags(a));
			this.WriteInt16(a.ComputeStatusCode());
			this.WriteInt32(a.GetTimestampBits());
			base.sink.WriteString(StringResolver.DecodeString(6L, null, 994098015, 1));
			// Three zero placeholders; the real values follow the data, written by
			// WriteEntryHeader.
			this.WriteInt32(0);
			this.WriteInt32(0);
			this.WriteInt32(0);
			byte[] b = this.EncodeName(a.GetLabel());
			if (a.IsActive())
			{
				a.BuildHeader();
			}
			int num2 = a.GetBuffer().Length;
			// A hidden record declares 20 more bytes of extra data, for the block written below.
			int num3 = a.GetIsHidden() ? 20 : 0;
			this.WriteInt16(b.Length);
			this.WriteInt16(num2 + num3);
			base.sink.WriteSegment(b, 0, b.Length);
			if (a.GetIsHidden())
			{
				base.sink.WriteString(DaemonDataSourceFactory.ResolveName('7', 8, 1485162854, typeof(SqlQueryVisitor)));
				this.WriteInt32(0);
				base.WriteInt64(0L);
				base.WriteInt64(0L);
			}
			base.sink.WriteSegment(a.GetBuffer(), 0, num2);
			this.totalBytes = 0L;
			this.state.Tables = a;
			this.crc.Reset();
			// Page sizes 8, 98 and 12 go through innerStream, which is reset for each record.
			if (num == 8 || num == 98 || num == 12)
			{
				base.innerStream.ႰႤႣ();
			}
			// An unloaded record clears the cipher so it cannot reuse the previous record's key
			// stream.
			if (!a.GetIsLoaded())
			{
				base.cipher = null;
				return;
			}
			// Active records wrap the sink until WriteTrailer unwraps it; the others write the
			// 12-byte nonce right away.
			if (a.IsActive())
			{
				if (this.keyMaterial == null)
				{
					this.keyMaterial = new KeyMaterial3();
					this.keyMaterial.SetEncrypted(!a.GetIsFlagged());
				}
				if (a.GetChecksum() != null && a.GetChecksum().Length > 0)
				{
					this.keyMaterial.cipherText = a.GetChecksum();
					this.keyMaterial.SetEncrypted(true);
				}
				base.sink = new EncryptingWriter(base.sink, a.GetMode(), a.LoadPage(), this.keyMaterial);
				base.cipher = null;
			}
			else
			{
				this.InitEncryptionHeader(a.LoadPage(), a.GetSize(), a.GetTimestampBits(), a.GetIsClosed());
				base.sink.WriteSegment(this.nonce, 0, this.nonce.Length);
			}
		}

		/// <summary>
		/// The stored size is the compressed count or totalBytes, plus the encryption overhead.
		/// Example: 100 stored bytes with a nonce, a 5-byte name, an empty buffer and not hidden
		/// give num2 = 112 and payloadLength += 112 + 35.
		/// </summary>
		public void WriteTrailer()
		{
			if (this.state.Tables == null)
			{
				throw new ProtocolException(199, DaemonDataSourceFactory.ResolveName('Ö', 1, 1485162845, typeof(SegmentedPayload)));
			}
			int num = this.state.Tables.GetPageSize();
			bool compressed = num == 8 || num == 98 || num == 12;
			if (compressed)
			{
				// The compressor is finished before its count is read, so the count covers all
				// output.
				base.Finish();
			}
			long num2 = compressed ? base.innerStream.ႠႤ() : this.totalBytes;
			if (this.state.Tables.LoadPage().Length > 0 && this.state.Tables.GetIsLoaded())
			{
				if (this.state.Tables.IsActive())
				{
					EncryptingWriter writer = (EncryptingWriter)base.sink;
					base.sink = writer.GetTarget();
					num2 += writer.GetWrittenCount();
					this.state.Tables.SetSize(0L);
				}
				else
				{
					if (this.state.Tables.GetIsClosed())
					{
						this.state.Tables.SetSize(this.crc.GetLength());
					}
					num2 += this.nonce.Length;
				}
			}
			else
			{
				this.state.Tables.SetSize(this.crc.GetLength());
			}
			this.state.Tables.SetCount(this.totalBytes);
			this.state.Tables.SetOffset(num2);
			this.payloadLength += num2;
			// The 30 fixed header bytes plus the name and the extra data match what WriteRecord
			// wrote.
			this.payloadLength += 30 + this.EncodeName(this.state.Tables.GetLabel()).Length + this.state.Tables.GetBuffer().Length + ((!this.state.Tables.GetIsHidden()) ? 0 : 20);
			this.WriteEntryHeader();
			this.entries.Add(this.state.Tables);
			this.state.Tables = null;
		}

		/// <summary>
		/// If the sink reports the string and the record is not closed, sizes are written as fields
		/// and the sink is reset. Otherwise a marker and sizes follow the data and add 16 bytes, or
		/// 24 with Initialized (4 + 4 + 8 + 8), to payloadLength.
		/// </summary>
		public void WriteEntryHeader()
		{
			bool flag = base.sink.HasString(StringResolver.DecodeString(9L, null, 994098008, 6));
			long num2 = this.state.Tables.GetOffset();
			this.totalBytes = this.state.Tables.GetCount();
			if (!this.state.Tables.GetIsClosed() && flag)
			{
				this.WriteInt32((int)this.state.Tables.GetSize());
				if (this.state.Tables.GetIsHidden())
				{
					// Hidden records write -1 for both sizes and repeat them as 64-bit values in a
					// block with tag 1 and length 16.
					this.WriteInt32(-1);
					this.WriteInt32(-1);
					base.sink.Reset();
					base.sink.HasString(DaemonDataSourceFactory.ResolveName('\\', 4, 1485162858, typeof(ReportWriter)));
					this.WriteInt16(1);
					this.WriteInt16(16);
					base.WriteInt64(this.totalBytes);
					base.WriteInt64(num2);
				}
				else
				{
					this.WriteInt32((int)num2);
					this.WriteInt32((int)this.totalBytes);
				}
				base.sink.Reset();
				return;
			}
			this.WriteInt32(134695760);
			this.WriteInt32((int)this.state.Tables.GetSize());
			if (this.state.Initialized)
			{
				base.WriteInt64(num2);
				base.WriteInt64(this.totalBytes);
			}
			else
			{
				this.WriteInt32((int)num2);
				this.WriteInt32((int)this.totalBytes);
			}
			this.payloadLength += 16L;
			if (this.state.Initialized)
			{
				this.payloadLength += 8L;
			}
			if (!flag)
			{
				base.sink.BeginWrite();
				// Records the same 24 or 16 just added to payloadLength.
				this.state.Tables.SetRevision(this.state.Initialized ? 24 : 16);
			}
		}

		/// <summary>
		/// Throws when no record is open. The CRC covers only plain bytes, from unencrypted or
		/// closed records.
		/// </summary>
		public override void Write(byte[] a, int b, int c)
		{
			if (this.state.Tables == null)
			{
				throw new ProtocolException(199, DaemonDataSourceFactory.ResolveName('W', 4, 1485162840, typeof(execmodel.OptimizationHolder)));
			}
			if (this.state.Tables.LoadPage().Length == 0 || this.state.Tables.GetIsClosed())
			{
				this.crc.WriteBuffer(a, b, c);
			}
			int num = this.state.Tables.GetPageSize();
			if (num == 0)
			{
				if (this.state.Tables.CheckPending())
				{
					// Encrypts in place, so the contents of the caller's array change.
					for (int i = b; i < b + c; i++)
					{
						byte b2 = (byte)(a[i] ^ base.cipher.GenerateByte());
						base.cipher.UpdateKeys(a[i]);
						a[i] = b2;
					}
				}
				base.sink.WriteSegment(a, b, c);
			}
			else if (num == 12)
			{
				this.WriteInChunks(a, b, c);
			}
			else
			{
				base.Write(a, b, c);
			}
			// Counts input bytes c, not the bytes that reach the sink.
			this.totalBytes += c;
		}

		/// <summary>
		/// Splits into slices of up to 1000 bytes, each followed by a call with an empty buffer;
		/// for example, c = 2500 gives 1000, 1000 and 500.
		/// </summary>
		private void WriteInChunks(byte[] a, int b, int c)
		{
			int num2;
			for (int num = c; num > 0; num -= num2)
			{
				num2 = ((num >= 1000) ? 1000 : num);
				base.innerStream.ႣႭ(a, b, num2);
				base.innerStream.ႷႠ(null, 0, 0);
				b += num2;
			}
		}

		public void WriteChunk(byte[] a, int b, int c)
		{
			try
			{
				this.WriteEncrypted(a, c);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Uses UTF-8 when name matches the configured string and otherwise bytes computed from
		/// name. A ProtocolException becomes an IOException that mentions name.
		/// </summary>
		private byte[] EncodeName(string a)
		{
			try
			{
				if (SmpSessionTable.KeysEqual<string, string>(this.name, ResponseParser.DecodeStringAlternate(8, 333513050, 'S'), 'ȭ', 'Ƀ'))
				{
					return ByteConverter.EncodeUtf8Bytes(a);
				}
				return ByteConverter.ComputeKeyBytes(a, this.name);
			}
			catch (ProtocolException)
			{
				throw new IOException(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(13, 1116059524, 0), this.name, TDS.Core.TDS_Token.DecodeCachedString(typeof(HttpFileService.HttpFileStream), 3, 1094158637), 'ϥ', 911));
			}
		}

		/// <summary>
		/// A value above Limits.MaxLength needs both a hidden record and Initialized, or an
		/// IOException is thrown.
		/// </summary>
		private void EnsureLargeFormat(DataRecord a)
		{
			if (!a.GetIsHidden())
			{
				throw new IOException(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.yuidatepicker), 6, 1094138629));
			}
			if (!this.state.Initialized)
			{
				throw new IOException(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSL.IEIPDaemonSEvents), 4, 1094138631));
			}
		}

		/// <summary>
		/// a is the entry count, written twice, and b is the directory length. The 44 counts the
		/// remaining bytes: two 16-bit fields plus five 64-bit ones. The last 64-bit value is the
		/// directory's end.
		/// </summary>
		public void WriteOffsets(int a, int b)
		{
			this.WriteInt32(101075792);
			base.WriteInt64(44L);
			this.WriteInt16(45);
			this.WriteInt16(45);
			base.WriteInt64(0L);
			base.WriteInt64(a);
			base.WriteInt64(a);
			base.WriteInt64(b);
			base.WriteInt64(this.payloadLength);
			this.WriteInt32(117853008);
			this.WriteInt32(0);
			base.WriteInt64(this.payloadLength + b);
			this.WriteInt32(1);
		}

		/// <summary>
		/// Writes one directory record per entry; num sums their lengths as 46 plus the variable
		/// parts. For example, a 5-byte name with no extra data and no alias gives 51.
		/// </summary>
		public override void Finish()
		{
			if (this.entries == null)
			{
				return;
			}
			if (this.state.Tables != null)
			{
				this.WriteTrailer();
			}
			byte[] array = this.EncodeName(base.label);
			int num = 0;
			for (int num2 = 0; num2 < this.entries.Size(); num2++)
			{
				DataRecord obj = (DataRecord)this.entries.Get(num2);
				int num3 = 0;
				int num4 = obj.ComputeStatusCode();
				this.WriteInt32(33639248);
				this.WriteInt16(obj.GetCapacity());
				this.WriteInt16(obj.GetCapacity());
				this.WriteInt16(this.ComputeFlags(obj));
				this.WriteInt16((short)num4);
				this.WriteInt32(obj.GetTimestampBits());
				this.WriteInt32((int)obj.GetSize());
				long num5 = obj.GetOffset();
				// Values above Limits.MaxLength are written as -1 and moved into the extra block,
				// 8 bytes each.
				if (num5 <= Limits.MaxLength)
				{
					this.WriteInt32((int)num5);
				}
				else
				{
					this.EnsureLargeFormat(obj);
					this.WriteInt32(-1);
					num3 += 8;
				}
				long num6 = obj.GetCount();
				if (num6 <= Limits.MaxLength)
				{
					this.WriteInt32((int)num6);
				}
				else
				{
					this.EnsureLargeFormat(obj);
					this.WriteInt32(-1);
					num3 += 8;
				}
				long num7 = obj.GetStamp();
				if (num7 > Limits.MaxLength)
				{
					this.EnsureLargeFormat(obj);
					num3 += 8;
				}
				// 4 bytes are added for the block's tag and length; two large values give 20, with
				// 16 written as the length.
				if (num3 > 0)
				{
					num3 += 4;
				}
				byte[] array2 = this.EncodeName(obj.GetLabel());
				this.WriteInt16(array2.Length);
				byte[] array3 = obj.GetBuffer();
				this.WriteInt16(array3.Length + num3);
				byte[] array4 = this.EncodeName(obj.GetAlias());
				this.WriteInt16(array4.Length);
				this.WriteInt16(0);
				this.WriteInt16(obj.GetIsDirty() ? 1 : 0);
				// A label matching the configured string requires bit 0x10 in depth.
				if (StringMatcher3.Matches<string, string>(obj.GetLabel(), ResponseParser.DecodeStringAlternate(3, 333515555, '!'), 'Ŀ', 'Ş') && (obj.GetDepth() & 0x10) == 0)
				{
					throw new IOException(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 1, 675221737));
				}
				this.WriteInt32(obj.GetDepth());
				if (num7 > Limits.MaxLength)
				{
					this.WriteInt32(-1);
				}
				else
				{
					this.WriteInt32((int)num7);
				}
				base.sink.WriteSegment(array2, 0, array2.Length);
				if (num3 > 0)
				{
					this.WriteInt16(1);
					this.WriteInt16(num3 - 4);
					if (num6 > Limits.MaxLength)
					{
						base.WriteInt64(num6);
					}
					if (num5 > Limits.MaxLength)
					{
						base.WriteInt64(num5);
					}
					if (num7 > Limits.MaxLength)
					{
						base.WriteInt64(num7);
					}
				}
				base.sink.WriteSegment(array3, 0, array3.Length);
				base.sink.WriteSegment(array4, 0, array4.Length);
				num += 46 + array2.Length + num3 + array3.Length + array4.Length;
			}
			// The extended block is written when Initialized is set or when payloadLength exceeds
			// Limits.MaxOffset.
			if (this.state.Initialized || this.payloadLength > Limits.MaxOffset)
			{
				this.WriteOffsets(this.entries.Size(), num);
			}
			this.WriteInt32(101010256);
			this.WriteInt16(0);
			this.WriteInt16(0);
			// Counts of 65534 or more are written as -1, which is 0xFFFF in 16 bits.
			int size2 = (this.entries.Size() >= 65534) ? -1 : this.entries.Size();
			this.WriteInt16((short)size2);
			this.WriteInt16((short)size2);
			this.WriteInt32(num);
			if (this.payloadLength > Limits.MaxOffset)
			{
				this.WriteInt32(-1);
			}
			else
			{
				this.WriteInt32((int)this.payloadLength);
			}
			this.WriteInt16(array.Length);
			base.sink.WriteSegment(array, 0, array.Length);
			base.sink.BeginWrite();
			// Clearing entries makes a repeated Finish do nothing.
			this.entries = null;
		}

		/// <summary>
		/// Flush ends the whole container, and EndWrite runs even if Finish throws.
		/// </summary>
		public override void Flush()
		{
			try
			{
				this.Finish();
			}
			finally
			{
				base.sink.EndWrite();
			}
		}

		/// <summary>
		/// Registration runs once, before the first use of the type.
		/// </summary>
		static RecordWriter2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
