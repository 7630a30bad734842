/*
 * Carries a message made of a numeric code, a text, a timestamp and a trailing byte block, and
 * adds block-wise buffered I/O on top of BufferedCipherStream. Getters call Envelope2.Process()
 * before returning their value, and setters call BeginRead() after storing a change. OnBufferReady
 * and OnStart write and read the fields in the same order. The byte block goes last with no length
 * prefix. ProcessBlock and FinishBlock share Buffer and WriteOffset: the first fills the buffer
 * from ReadData, and the second passes that count to WriteData and resets it.
 */
using System;

namespace DataAccess
{
	internal sealed class ServerSession2 : BufferedCipherStream
	{
		public ServerSession2()
		{
			// Context starts as a fresh buffer, code as 98, mode as 11, and the timestamp is taken
			// when the object is built.
			this.state = new PageHandle.StateHolder();
			this.text = new ByteBuffer6();
			object value = new ByteBuffer6();
			this.state.Context = (ByteBuffer6)value;
			base.SetMode(11);
			this.code = 98;
			this.timestamp = CryptoHelpers2.GetCurrentTimestamp();
		}

		static ServerSession2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Despite the name, nothing is reset: the method returns the code field.
		/// </summary>
		public int Reset()
		{
			((Envelope2)this).Process();
			int num = this.code;
			int result = num;
			return result;
		}

		public void SetMode(int value)
		{
			bool flag = this.code == value;
			if (flag)
			{
				return;
			}
			this.code = value;
			this.BeginRead();
		}

		public string GetQuoteString()
		{
			((Envelope2)this).Process();
			string result = this.text.GetText();
			return result;
		}

		public void WriteText(string value)
		{
			bool unchanged;
			// A value that IsNonEmptyString accepts is always stored and triggers BeginRead, even
			// when it equals the current text. Only other values are compared first.
			if (!CryptoHelpers2.IsNonEmptyString(value))
			{
				unchanged = this.text.EqualsText(value);
			}
			else
			{
				unchanged = false;
			}
			if (!unchanged)
			{
				this.text.SetText(value);
				this.BeginRead();
			}
		}

		public long IsMarked()
		{
			((Envelope2)this).Process();
			long result = this.timestamp;
			return result;
		}

		public byte[] GetHeaderSeparator()
		{
			((Envelope2)this).Process();
			return this.state.Context.GetBytes();
		}

		public int GetMode()
		{
			((Envelope2)this).Process();
			int length = this.state.Context.GetLength();
			return length;
		}

		/// <summary>
		/// There is no equality check here, so every call triggers BeginRead, even with identical
		/// bytes.
		/// </summary>
		public void WriteBytes(byte[] data, int length)
		{
			this.state.Context.SetBytes(data, length);
			this.BeginRead();
		}

		public override int GetBlockSize()
		{
			int result = 2;
			return result;
		}

		/// <summary>
		/// The second header byte plus 4: header[1] = 0x10 gives 20, and 0xFF gives 259. The header
		/// must have at least two bytes.
		/// </summary>
		public int ParseLength(byte[] header)
		{
			return (header[1] & 255) + 4;
		}

		protected internal override void OnBufferReady(ByteBuffer6 buffer)
		{
			Envelope2.WriteInt(buffer, this.code, 1);
			bool flag = this.text.GetLength() > 0;
			if (flag)
			{
				// The length prefix is the encoded byte count from EncodeToBytesRaw, which can
				// differ from the character count.
				Envelope2.WriteInt(buffer, StringDecoder.EncodeToBytesRaw(this.text.GetText()).Length, 1);
				Envelope2.WriteString(buffer, this.text.GetText());
			}
			else
			{
				Envelope2.WriteInt(buffer, 0, 1);
			}
			Envelope2.WriteMilliseconds(buffer, this.timestamp);
			// The byte block is appended raw, which is why it must remain the final field.
			buffer.Append(this.state.Context.GetBytes(), this.state.Context.GetLength());
		}

		protected internal override void OnStart()
		{
			this.code = this.ReadValue(1);
			this.text.Clear();
			// The one-value length read here sizes the text read, matching the prefix written by
			// OnBufferReady.
			this.ReadInto(this.text, this.ReadValue(1));
			this.timestamp = this.ReadMilliseconds();
			this.state.Context.Clear();
			// A count of -1 is used because the block has no length prefix; it is the last field
			// read.
			this.CopyTo(this.state.Context, -1);
		}

		protected internal override void ProcessBlock()
		{
			// Both offsets are reset so each block starts at the beginning of Buffer.
			base.ReadOffset = 0;
			base.WriteOffset = 0;
			// At most 131072 bytes are read. A count of zero or less leaves WriteOffset at 0, so
			// FinishBlock then writes nothing.
			int count = this.ReadData(base.Buffer, 131072);
			if (count > 0)
			{
				base.WriteOffset = count;
			}
		}

		protected internal override void FinishBlock()
		{
			// Writes exactly the bytes ProcessBlock recorded, then clears the count so that a
			// repeated call writes nothing.
			this.WriteData(base.Buffer, base.WriteOffset);
			base.WriteOffset = 0;
		}

		/// <summary>
		/// Appends the code through LookupEscapeSequence, the text and the timestamp. The byte
		/// block appears only inside the conditional section.
		/// </summary>
		public override string ToString()
		{
			base.ToString();
			base.Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506722, '$', 0));
			base.Output.AppendText(CryptoHelpers2.LookupEscapeSequence(this.Reset()));
			base.Output.AppendText(ResponseParser.DecodeStringFromTable(1, 851906490, 'ì'));
			base.Output.AppendText(this.GetQuoteString());
			base.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConditionRewriter), 8, 1094149040));
			CryptoHelpers2.WriteTimestampValue(this.IsMarked(), nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675232941), base.Output);
			base.Output.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675239214));
			if (this.GetOsMajorVersion() || this.Process())
			{
				base.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(RecordWriter), 1, 1094148850));
				if (this.GetOsMajorVersion())
				{
					base.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(ErrorMessages2), 7, 1094148837));
					base.Output.AppendNumber(base.GetQuoteString());
					// For codes 116 and 117 the block is shown as a raw slice of its length. Every
					// other code uses WriteEncodedBlock.
					if (this.Reset() == 116 || this.Reset() == 117)
					{
						CryptoHelpers2.WriteSlice(base.Output, this.GetHeaderSeparator(), 0, this.GetMode());
					}
					else
					{
						CryptoHelpers2.WriteEncodedBlock(this.GetHeaderSeparator(), this.GetMode(), base.Output);
					}
				}
			}
			string result = base.Output.GetText();
			return result;
		}

		private int code;

		private ByteBuffer6 text;

		private long timestamp;

		private PageHandle.StateHolder state;
	}
}
