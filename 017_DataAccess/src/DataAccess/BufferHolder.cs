using System;

namespace DataAccess
{
	/// <summary>
	/// Holds four byte buffers (first, range start, third, fourth) plus two scratch buffers that
	/// receive built text; range end doubles as the output of the fourth-inclusive text form.
	/// </summary>
	internal sealed class BufferHolder : RecordBase
	{
		public BufferHolder()
		{
			this.firstBuffer = new ByteBuffer6();
			this.range.Start = new ByteBuffer6();
			this.thirdBuffer = new ByteBuffer6();
			this.fourthBuffer = new ByteBuffer6();
			this.textBuffer = new ByteBuffer6();
			this.range.End = new ByteBuffer6();
		}

		public BufferHolder(byte[] A_0, byte[] A_1, byte[] A_2)
		{
			this.firstBuffer = new ByteBuffer6();
			this.range.Start = new ByteBuffer6();
			this.thirdBuffer = new ByteBuffer6();
			this.fourthBuffer = new ByteBuffer6();
			this.textBuffer = new ByteBuffer6();
			this.range.End = new ByteBuffer6();
			// Clearing runs before the byte arrays are copied in, so every buffer the caller does
			// not supply starts out empty.
			this.GetQuoteString();
			this.firstBuffer.SetBytes(A_0);
			this.range.Start.SetBytes(A_1);
			this.thirdBuffer.SetBytes(A_2);
		}

		public BufferHolder(byte[] A_0, byte[] A_1, byte[] A_2, byte[] A_3)
		{
			this.firstBuffer = new ByteBuffer6();
			this.range.Start = new ByteBuffer6();
			this.thirdBuffer = new ByteBuffer6();
			this.fourthBuffer = new ByteBuffer6();
			this.textBuffer = new ByteBuffer6();
			this.range.End = new ByteBuffer6();
			this.GetQuoteString();
			this.firstBuffer.SetBytes(A_0);
			this.range.Start.SetBytes(A_1);
			this.thirdBuffer.SetBytes(A_2);
			this.fourthBuffer.SetBytes(A_3);
		}

		public byte[] GetSlotBytes()
		{
			return this.GetBufferBytes(this.range.Start);
		}

		public void SetSlotBytes(byte[] value)
		{
			this.SetBuffer(this.range.Start, value, 0, (value == null) ? 0 : value.Length);
		}

		public byte[] GetCrLf()
		{
			return this.GetBufferBytes(this.firstBuffer);
		}

		public void SetFirstBytes(byte[] value)
		{
			this.SetBuffer(this.firstBuffer, value, 0, (value == null) ? 0 : value.Length);
		}

		public byte[] GetFourthBytes()
		{
			return this.GetBufferBytes(this.fourthBuffer);
		}

		public void SetFourthBytes(byte[] value)
		{
			this.SetBuffer(this.fourthBuffer, value, 0, (value == null) ? 0 : value.Length);
		}

		public byte[] GetThirdBytes()
		{
			return this.GetBufferBytes(this.thirdBuffer);
		}

		public void SetThirdBytes(byte[] value)
		{
			this.SetBuffer(this.thirdBuffer, value, 0, (value == null) ? 0 : value.Length);
		}

		public string GetOsMajorVersion()
		{
			// HasAnyData returns true only when all four data buffers are empty; in that case a
			// fixed string is returned instead of building text.
			if (this.HasAnyData())
			{
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u009A');
			}
			this.textBuffer.Clear();
			this.BuildText(false, this.textBuffer);
			return this.textBuffer.GetText();
		}

		/// <summary>
		/// Null or zero-length input is ignored and leaves every buffer unchanged; otherwise the
		/// header check throws before any buffer is parsed into.
		/// </summary>
		public void SetText(string A_0)
		{
			if (A_0 != null && execmodel.ExistsExecutor.GetLength<string>(A_0, 'Ë', 'ÿ') > 0)
			{
				this.ValidateHeader(A_0, false);
				this.ParseText(A_0, false);
			}
		}

		public string GetHeaderSeparator()
		{
			// IsEmpty is true when all buffers are empty or the fourth buffer alone is empty,
			// because the secondary form also writes the fourth buffer.
			if (this.IsEmpty())
			{
				return ResponseParser.DecodeStringAlternate(7, 333513045, 't');
			}
			this.range.End.Clear();
			this.BuildText(true, this.range.End);
			return this.range.End.GetText();
		}

		public void SetSecondaryText(string A_0)
		{
			if (A_0 != null && execmodel.ExistsExecutor.GetLength<string>(A_0, 'ĳ', 'ć') > 0)
			{
				this.ValidateHeader(A_0, true);
				this.ParseText(A_0, true);
			}
		}

		public void ApplyState(KeyMaterial A_0)
		{
			this.SetFirstBytes(A_0.Salt);
			this.SetSlotBytes(A_0.Iv);
			this.SetThirdBytes(A_0.Nonce);
			this.SetFourthBytes(A_0.Padding);
		}

		/// <summary>
		/// Always returns 0; the four record fields are overwritten even with empty arrays.
		/// </summary>
		public int SaveState(KeyMaterial A_0)
		{
			A_0.Salt = this.GetCrLf();
			A_0.Iv = this.GetSlotBytes();
			A_0.Nonce = this.GetThirdBytes();
			A_0.Padding = this.GetFourthBytes();
			return 0;
		}

		public void GetQuoteString()
		{
			this.firstBuffer.Clear();
			this.range.Start.Clear();
			this.thirdBuffer.Clear();
			this.fourthBuffer.Clear();
			this.textBuffer.Clear();
			this.range.End.Clear();
		}

		public bool HasAnyData()
		{
			if (this.firstBuffer.GetLength() > 0 || this.thirdBuffer.GetLength() > 0 || this.range.Start.GetLength() > 0 || this.fourthBuffer.GetLength() > 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Differs from HasAnyData only in also requiring a non-empty fourth buffer.
		/// </summary>
		public bool IsEmpty()
		{
			if (this.HasAnyData())
			{
				return true;
			}
			return this.fourthBuffer.GetLength() <= 0;
		}

		public override object Clone()
		{
			// Each buffer is copied into its own, and the text buffers start empty, so the clone
			// and this instance share no buffers.
			BufferHolder copy = (BufferHolder)base.MemberwiseClone();
			copy.firstBuffer = this.CopyBuffer(this.firstBuffer);
			copy.range.Start = this.CopyBuffer(this.range.Start);
			copy.range.End = new ByteBuffer6();
			copy.thirdBuffer = this.CopyBuffer(this.thirdBuffer);
			copy.fourthBuffer = this.CopyBuffer(this.fourthBuffer);
			copy.textBuffer = new ByteBuffer6();
			return copy;
		}

		private ByteBuffer6 CopyBuffer(ByteBuffer6 A_0)
		{
			ByteBuffer6 copy = new ByteBuffer6();
			byte[] data = this.GetBufferBytes(A_0);
			this.SetBuffer(copy, data, 0, (data == null) ? 0 : data.Length);
			return copy;
		}

		private byte[] GetBufferBytes(ByteBuffer6 A_0)
		{
			return (byte[])A_0.GetBytes();
		}

		private void SetBuffer(ByteBuffer6 A_0, byte[] A_1, int A_2, int A_3)
		{
			// Null input or a non-positive count clears the target rather than failing.
			if (A_1 == null || A_3 <= 0)
			{
				A_0.Clear();
				return;
			}
			// For example, offset 2 with count 5 on a 6-byte array reaches byte 7 and throws with
			// code 105.
			if (A_2 + A_3 > A_1.Length)
			{
				throw new AppException(105, MelmeTro.Formatters.toitalic.DecodeString(991509289, 'ñ', 4));
			}
			A_0.SetBytes(StringDecoder.SliceBytes(A_1, A_2, A_3));
		}

		/// <summary>
		/// The buffers are written in a fixed order (first, start, third, then fourth when A_0 is
		/// true), and ParseText must read them back in that same order.
		/// </summary>
		private void BuildText(bool A_0, ByteBuffer6 A_1)
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			RecordWriter6.WriteRangePair(buffer, this.firstBuffer);
			RecordWriter6.WriteRangePair(buffer, this.range.Start);
			RecordWriter6.WriteRangePair(buffer, this.thirdBuffer);
			if (A_0)
			{
				RecordWriter6.WriteRangePair(buffer, this.fourthBuffer);
			}
			A_1.Clear();
			RecordWriter6.WriteKeyedBytes((byte[])buffer.GetBytes(), buffer.GetLength(), A_0 ? TDS.Core.TDS_Token.DecodeCachedString(typeof(FileSink), 4, 1094150854) : TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.GreaterThanLessThan), 0, 1094150879), A_1);
		}

		private void ParseText(string A_0, bool A_1)
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			RecordWriter6.WriteEncryptedString(A_0, A_1 ? TDS.Core.TDS_Token.DecodeCachedString(typeof(ItemQueue), 8, 1094150858) : TDS.Core.TDS_Token.DecodeCachedString(typeof(ChecksumPackageLoader), 8, 1094150871), buffer);
			// An empty decode result leaves the existing buffer contents untouched.
			if (buffer.GetLength() <= 0)
			{
				return;
			}
			RecordWriter6.WriteChecksumPair(buffer, this.firstBuffer);
			RecordWriter6.WriteChecksumPair(buffer, this.range.Start);
			RecordWriter6.WriteChecksumPair(buffer, this.thirdBuffer);
			if (A_1)
			{
				RecordWriter6.WriteChecksumPair(buffer, this.fourthBuffer);
			}
		}

		/// <summary>
		/// The text is normalized before it is compared, and a header that does not match throws
		/// code 122 before any parsing happens.
		/// </summary>
		private void ValidateHeader(string A_0, bool A_1)
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.SetText(A_0);
			buffer.Trim();
			string header;
			if (A_1)
			{
				header = ResponseParser.DecodeStringFromTable(0, 851902566, 'Ð');
			}
			else
			{
				header = MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u009A', 279023871);
			}
			if (!buffer.Matches(header))
			{
				throw new AppException(122, TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockEncoder2), 1, 1094150462));
			}
		}

		static BufferHolder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private ByteBuffer6 firstBuffer;

		private ByteBuffer6 thirdBuffer;

		private ByteBuffer6 fourthBuffer;

		private ByteBuffer6 textBuffer;

		private PageCursor.CursorRange range;
	}
}
