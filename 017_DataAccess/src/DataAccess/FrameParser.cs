namespace DataAccess
{
	/// <summary>
	/// Record written under tag 48, holding three required parts, an optional part tagged 160, two
	/// more required parts and an optional part tagged 161.
	/// </summary>
	internal sealed class FrameParser : BufferReader
	{
		
		internal UpgradeSyncContainer HeaderReader;
		
		internal CompositeWriter3 PayloadReader;
		
		internal EmptyNode HandshakeReader;
		
		internal ByteItemWriter Transport;
		
		internal BufferedStreamWriter AuthReader;
		
		internal PlainNode ChannelReader;
		
		internal DisabledReader CipherTransport;
		
		private FormatterStateHolder.ConnectionStateFlags state;
		
		public FrameParser()
		{
			this.state = new FormatterStateHolder.ConnectionStateFlags();
			this.HeaderReader = new UpgradeSyncContainer();
			this.PayloadReader = new CompositeWriter3();
			this.HandshakeReader = new EmptyNode();
			this.Transport = new ByteItemWriter();
			this.AuthReader = new EmptyNode();
			this.ChannelReader = new PlainNode();
			this.CipherTransport = new DisabledReader();
			bool flag = false;
			this.state.flag = flag;
			this.bxc = false;
			// The optional parts start hidden; they are written only after the matching probe has
			// marked them present.
			base.Level = 48;
			this.Transport.SetVisible(false);
			this.CipherTransport.SetVisible(false);
			this.Transport.Level = 160;
			this.CipherTransport.Level = 161;
		}
		
		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			this.HeaderReader.Accept(buffer as ByteBuffer4);
			this.PayloadReader.Accept(buffer);
			this.HandshakeReader.Accept(buffer as ByteBuffer4);
			bool flag = this.Transport.IsVisible2();
			if (flag)
			{
				this.Transport.SetLevel(160);
				this.Transport.Accept(buffer as ByteBuffer4);
			}
			this.AuthReader.Accept(buffer as ByteBuffer4);
			this.ChannelReader.Accept(buffer as ByteBuffer4);
			flag = this.CipherTransport.IsVisible2();
			if (flag)
			{
				this.CipherTransport.SetLevel(161);
				this.CipherTransport.Accept(buffer as ByteBuffer4);
			}
			(buffer as ByteBuffer4).WrapAs(base.Level);
			output.Append(((ByteBuffer4)buffer).ToArray());
		}
		
		/// <summary>
		/// Reads the fixed parts in order and returns early at the first one not yet complete, so a
		/// later call can resume with more data; the optional tagged parts are decided once from
		/// the next byte.
		/// </summary>
		protected internal override int ReadTail(byte[] data, int offset)
		{
			bool flag = false;
			offset = this.HeaderReader.ReadValue(data, offset);
			flag = this.HeaderReader.IsDone;
			if (!flag)
			{
				return offset;
			}
			offset = this.PayloadReader.ReadValue(data, offset);
			flag = this.PayloadReader.IsDone;
			if (!flag)
			{
				return offset;
			}
			offset = this.HandshakeReader.ReadValue(data, offset);
			flag = this.HandshakeReader.IsDone;
			if (!flag)
			{
				return offset;
			}
			// The presence of the optional part tagged 160 is decided from the first byte after
			// the handshake part, and only once, because the flag set in the probe keeps it from
			// being re-read on a resumed call.
			flag = this.state.flag;
			if (!flag)
			{
				// With no byte left there is nothing to probe yet, so parsing stops here and the
				// probe runs on a later call.
				if (offset >= data.Length)
				{
					return offset;
				}
				this.SkipBytes(data, offset);
			}
			flag = this.Transport.IsVisible2();
			if (flag)
			{
				offset = this.Transport.ReadValue(data, offset);
			}
			offset = this.AuthReader.ReadValue(data, offset);
			flag = this.AuthReader.IsDone;
			if (!flag)
			{
				return offset;
			}
			offset = this.ChannelReader.ReadValue(data, offset);
			flag = this.ChannelReader.IsDone;
			if (!flag)
			{
				return offset;
			}
			// Every part after the channel part is optional, so the end of the data here is a
			// valid place to stop.
			if (offset >= data.Length)
			{
				return offset;
			}
			flag = this.bxc;
			if (!flag)
			{
				this.ValidateEnd(data, offset);
			}
			flag = this.CipherTransport.IsVisible2();
			if (flag)
			{
				offset = this.CipherTransport.ReadValue(data, offset);
			}
			offset = base.SkipBytes(data, offset);
			return offset;
		}
		
		protected internal void SkipBytes(byte[] data, int offset)
		{
			bool flag = this.ReadByte(data, offset) == 160;
			if (flag)
			{
				this.Transport.SetVisible(true);
			}
			else
			{
				this.Transport.SetVisible(false);
			}
			this.state.flag = true;
		}
		
		protected internal void ValidateEnd(byte[] data, int offset)
		{
			// Masked test: any byte with both bits of 160 set, such as 161 or 0xA5, counts as a
			// match, unlike the exact comparison in the probe for the Transport part.
			bool flag = (this.ReadByte(data, offset) & 160) == 160;
			if (flag)
			{
				this.CipherTransport.SetVisible(true);
			}
			else
			{
				this.CipherTransport.SetVisible(false);
			}
			this.bxc = true;
		}
		
		static FrameParser()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
