/*
 * Holds a small channel state record (a version, an index, an offset, a read count, a byte payload
 * and a ready flag) and serializes it through the Envelope2 base. Each getter calls base.Process()
 * before returning its value. Each setter returns early when the new value equals the stored one;
 * otherwise it stores it and calls base.BeginRead(). OnBufferReady writes the fields in a fixed
 * order, and OnStart reads them back in that same order, so the two must be changed together.
 */
namespace DataAccess
{
	internal sealed class ChannelState : Envelope2
	{
		/// <summary>
		/// Defaults: mode 4, version 3, index 0, ReadCount 1, Offset 2, ready false. Version 3 is
		/// the only value OnStart accepts, so a default instance survives a write and read round
		/// trip.
		/// </summary>
		public ChannelState()
		{
			this.state = new KeyBlobBase.SignatureState();
			base.Scratch = new ByteBuffer6();
			base.SetMode(4);
			this.version = 3;
			this.index = 0;
			int num = 1;
			this.state.ReadCount = num;
			int num2 = 2;
			this.state.Offset = num2;
			this.ready = false;
		}

		/// <summary>
		/// Runs once, before the first use of the type, so the resolver is registered before any
		/// instance is built.
		/// </summary>
		static ChannelState()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Returns the version field, not anything related to line endings.
		/// </summary>
		public int GetCrLf()
		{
			base.Process();
			int num = this.version;
			return num;
		}

		/// <summary>
		/// Returns the index field.
		/// </summary>
		public int GetOsMajorVersion()
		{
			base.Process();
			int num = this.index;
			return num;
		}

		public void SetIndex(int value)
		{
			bool flag = this.index == value;
			if (flag)
			{
				return;
			}
			this.index = value;
			base.BeginRead();
		}

		/// <summary>
		/// Returns state.ReadCount, which the constructor sets to 1.
		/// </summary>
		public int GetHeaderSeparator()
		{
			base.Process();
			int readCount = this.state.ReadCount;
			return readCount;
		}

		/// <summary>
		/// Unlike base.SetMode, this overload changes state.ReadCount, not the mode.
		/// </summary>
		public void SetMode(int value)
		{
			bool flag = this.state.ReadCount == value;
			if (flag)
			{
				return;
			}
			int readCount = value;
			this.state.ReadCount = readCount;
			base.BeginRead();
		}

		/// <summary>
		/// Hides base.Process(), which it calls first, and returns state.Offset.
		/// </summary>
		public int Process()
		{
			base.Process();
			int offset = this.state.Offset;
			return offset;
		}

		public void SetOffset(int value)
		{
			bool flag = this.state.Offset == value;
			if (flag)
			{
				return;
			}
			int offset = value;
			this.state.Offset = offset;
			base.BeginRead();
		}

		public byte[] GetMode()
		{
			base.Process();
			return base.Scratch.GetBytes();
		}

		public void WritePayload(byte[] data, int length)
		{
			// The comparison covers only the first length bytes of data, so an identical payload
			// does not trigger BeginRead.
			bool flag = base.Scratch.ContentEquals(data, length);
			if (flag)
			{
				return;
			}
			base.Scratch.SetBytes(data, length);
			base.BeginRead();
		}

		public bool BeginRead()
		{
			base.Process();
			bool result = this.ready;
			return result;
		}

		public void SetReady(bool value)
		{
			bool flag = this.ready == value;
			if (flag)
			{
				return;
			}
			this.ready = value;
			base.BeginRead();
		}

		/// <summary>
		/// Wire order: version, index, offset, read count, payload, ready flag. Each integer is
		/// written with a width argument of 1.
		/// </summary>
		protected internal override void OnBufferReady(ByteBuffer6 buffer)
		{
			Envelope2.WriteInt(buffer, this.version, 1);
			Envelope2.WriteInt(buffer, this.index, 1);
			Envelope2.WriteInt(buffer, this.state.Offset, 1);
			Envelope2.WriteInt(buffer, this.state.ReadCount, 1);
			// An empty Scratch is rejected with error 114, so a payload must be stored first, for
			// example through WritePayload.
			bool flag = base.Scratch.GetLength() > 0;
			if (!flag)
			{
				throw new AppException(114, CryptoHelpers2.LookupTypeName(114));
			}
			Envelope2.WriteBytesChecked(buffer, base.Scratch.GetBytes(), base.Scratch.GetLength());
			// The flag is inverted on the wire: ready true is written as 0 and false as 1. OnStart
			// maps 0 back to true.
			Envelope2.WriteInt(buffer, this.ready ? 0 : 1, 1);
		}

		/// <summary>
		/// Mirrors OnBufferReady field by field. Reading offset before read count matches the write
		/// order.
		/// </summary>
		protected internal override void OnStart()
		{
			this.version = this.ReadValue(1);
			// Any version other than 3 aborts the read with error 108, before the remaining fields
			// are read.
			bool flag = this.version == 3;
			if (!flag)
			{
				throw new AppException(108, ReturnValueCommand.DecodeTableEntry(1079313491, 24, 3, 15L));
			}
			this.index = this.ReadValue(1);
			this.state.Offset = this.ReadValue(1);
			this.state.ReadCount = this.ReadValue(1);
			// Scratch is cleared first so the incoming payload replaces the old bytes instead of
			// being appended to them.
			base.Scratch.Clear();
			this.CopyEightBytes(base.Scratch);
			this.ready = this.ReadValue(1) == 0;
		}

		/// <summary>
		/// Appends a label and a value for each field to Output. The index is shown twice, once raw
		/// and once through LookupTokenName, and the payload is written with WriteEncodedBlock
		/// using 8. The base result is discarded, and only Output's text is returned.
		/// </summary>
		public override string ToString()
		{
			base.ToString();
			this.Output.AppendText(ResponseParser.DecodeStringFromTable(7, 851906396, 'w'));
			this.Output.AppendNumber(this.GetCrLf());
			this.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(SocketConnection2.CallbackState), 0, 1094149031));
			this.Output.AppendNumber(this.GetOsMajorVersion());
			this.Output.AppendText(ResponseParser.DecodeStringAlternate(1, 333517663, 'w'));
			this.Output.AppendText(CryptoHelpers2.LookupTokenName(this.GetOsMajorVersion()));
			this.Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313509, 29, 7, 7L));
			this.Output.AppendText(CryptoHelpers2.GetCodeName(this.Process()));
			this.Output.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Ð', 279025816));
			this.Output.AppendText(CryptoHelpers2.LookupCharName(this.GetHeaderSeparator()));
			this.Output.AppendText(ResponseParser.DecodeStringAlternate(7, 333563941, '\u001E'));
			CryptoHelpers2.WriteEncodedBlock(this.GetMode(), 8, this.Output);
			this.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(PageBuffer2), 3, 1094148938));
			this.Output.AppendText(this.BeginRead() ? nsoftware.IPWorks.ECertMgr.DecodeString(13, 0, 675263342) : MelmeTro.core.MIMEPart.DecodeString(null, 0, 'j', 278968238));
			string result = this.Output.GetText();
			return result;
		}

		private int version;

		private int index;

		private bool ready;

		private KeyBlobBase.SignatureState state;

		/// <summary>
		/// Plain holder with no behavior: two JavaVector queues and one IQueryResolver, all
		/// assigned from outside.
		/// </summary>
		internal sealed class PendingQueues
		{
			internal PendingQueues()
			{
			}

			internal MelmeTro.core.j2cs.JavaVector inbound;

			internal IQueryResolver pending;

			internal MelmeTro.core.j2cs.JavaVector outbound;
		}
	}
}
