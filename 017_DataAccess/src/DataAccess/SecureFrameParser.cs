using System;

namespace DataAccess
{
	
	/// <summary>
	/// Record under tag 48: header, exchange and session parts, then an optional part tagged 160,
	/// an optional part tagged 161, and a list of FrameParser records.
	/// </summary>
	internal sealed class SecureFrameParser : BufferReader
	{
		
		internal UpgradeSyncContainer HeaderStage;
		
		internal JoinWriter ExchangeStage;
		
		internal PipelineEncoder SessionStage;
		
		internal ListWriter ChannelStage;
		
		internal DisabledReader CipherStage;
		
		internal FrameParserFactory AuthStage;
		
		private bool channelChecked;
		
		private FormatterStateHolder.ConnectionStateFlags state;
		
		public SecureFrameParser()
		{
			this.state = new FormatterStateHolder.ConnectionStateFlags();
			this.HeaderStage = new UpgradeSyncContainer();
			this.ExchangeStage = new JoinWriter();
			this.SessionStage = new PipelineEncoder();
			this.ChannelStage = new ListWriter();
			this.CipherStage = new DisabledReader();
			this.AuthStage = new FrameParserFactory();
			this.channelChecked = false;
			bool flag = false;
			this.state.flag = flag;
			base.Level = 48;
			this.ChannelStage.Level = 160;
			this.CipherStage.SetVisible(false);
		}
		
		public SecureFrameParser(CodecOptions options)
		{
			this.state = new FormatterStateHolder.ConnectionStateFlags();
			this.HeaderStage = new UpgradeSyncContainer();
			this.ExchangeStage = new JoinWriter();
			this.SessionStage = new PipelineEncoder();
			this.ChannelStage = new ListWriter();
			this.CipherStage = new DisabledReader();
			this.AuthStage = new FrameParserFactory();
			this.channelChecked = false;
			bool flag = false;
			this.state.flag = flag;
			// Replaces the session part created above with one built from the given options; every
			// other field matches the parameterless constructor.
			this.SessionStage = new PipelineEncoder(options);
			base.Level = 48;
			this.ChannelStage.Level = 160;
			this.CipherStage.SetVisible(false);
		}
		
		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			// The header payload is set to 1 on every write, overwriting any value already held.
			this.HeaderStage.Payload = 1;
			this.HeaderStage.Accept(buffer as ByteBuffer4);
			this.ExchangeStage.Accept(buffer as ByteBuffer4);
			this.SessionStage.Accept(buffer);
			bool flag = this.ChannelStage.IsVisible2();
			if (flag)
			{
				this.ChannelStage.SetLevel(160);
				this.ChannelStage.Accept(buffer as ByteBuffer4);
			}
			flag = this.CipherStage.IsVisible2();
			if (flag)
			{
				this.CipherStage.SetLevel(161);
				this.CipherStage.Accept(buffer as ByteBuffer4);
			}
			this.AuthStage.Accept(buffer as ByteBuffer4);
			(buffer as ByteBuffer4).WrapAs(base.Level);
			output.Append(((ByteBuffer4)buffer).ToArray());
		}
		
		protected internal override int ReadTail(byte[] data, int offset)
		{
			bool flag;
			offset = this.HeaderStage.ReadValue(data, offset);
			flag = this.HeaderStage.IsDone;
			if (!flag)
			{
				return offset;
			}
			offset = this.ExchangeStage.ReadValue(data, offset);
			flag = this.ExchangeStage.IsDone;
			if (!flag)
			{
				return offset;
			}
			offset = this.SessionStage.ReadValue(data, offset);
			flag = this.SessionStage.IsDone;
			if (!flag)
			{
				return offset;
			}
			// Each optional tag is probed only once; the flags keep a resumed parse from probing
			// again at a different offset.
			if (!this.channelChecked)
			{
				// Stops when the data ends before the probe byte, so presence is decided only once
				// a byte is available.
				if (offset >= data.Length)
				{
					return offset;
				}
				this.MarkChannelStage(data, offset);
			}
			flag = this.ChannelStage.IsVisible2();
			if (flag)
			{
				offset = this.ChannelStage.ReadValue(data, offset);
			}
			flag = this.state.flag;
			if (!flag)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.MarkCipherStage(data, offset);
			}
			flag = this.CipherStage.IsVisible2();
			if (flag)
			{
				offset = this.CipherStage.ReadValue(data, offset);
			}
			// The list part is required: the record stays incomplete until it is done.
			offset = this.AuthStage.ReadValue(data, offset);
			flag = this.AuthStage.IsDone;
			if (!flag)
			{
				return offset;
			}
			offset = this.SkipBytes(data, offset);
			return offset;
		}
		
		private void MarkChannelStage(byte[] data, int offset)
		{
			// Exact match: only a byte equal to 160 marks the channel part present.
			bool flag = this.ReadByte(data, offset) == 160;
			if (flag)
			{
				this.ChannelStage.SetVisible(true);
			}
			else
			{
				this.ChannelStage.SetVisible(false);
			}
			this.channelChecked = true;
		}
		
		private void MarkCipherStage(byte[] data, int offset)
		{
			// Exact match on 161; this runs after the channel part has been read, so it tests the
			// byte that follows that part.
			bool flag = this.ReadByte(data, offset) == 161;
			if (flag)
			{
				this.CipherStage.SetVisible(true);
			}
			else
			{
				this.CipherStage.SetVisible(false);
			}
			SecureFrameParser parser = this;
			bool flag2 = true;
			parser.state.flag = flag2;
		}
		
		static SecureFrameParser()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		
		internal sealed class ExchangeState
		{
			
			internal MelmeTro.MIRORELContext context;
			
			internal Exception error;
			
			internal MelmeTro.core.j2cs.JavaHashtable headers;
			
			internal int retryCount;
			
			internal bool isReady;
			
			internal bool isDone;
			
			internal ExchangeState()
			{
			}
		}
		
		internal sealed class StatementState
		{
			
			internal EvdeFen.Sql.StatementType statementType;
			
			internal StatementState()
			{
			}
		}
	}
}
