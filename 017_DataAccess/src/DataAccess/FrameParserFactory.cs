namespace DataAccess
{
	internal sealed class FrameParserFactory : CompositeItem
	{
		
		public FrameParserFactory()
		{
			base.Level = 49;
		}
		
		/// <summary>
		/// Writes each item in turn under tag 49 and throws on the first item that is not a
		/// FrameParser, so an output with an item of the wrong kind stops partway.
		/// </summary>
		public override void Accept(ByteBuffer4 output)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			for (int i = 0; i < base.Items.Size(); i++)
			{
				bool flag = base.Items.Get(i) is FrameParser;
				if (!flag)
				{
					throw new ProtocolException(222, StringResolver.DecodeString(12L, null, 994097803, 8));
				}
				((FrameParser)base.Items.Get(i)).Accept(buffer);
			}
			(buffer as ByteBuffer4).WrapAs(base.Level);
			output.Append((buffer as ByteBuffer4).ToArray());
		}
		
		/// <summary>
		/// Each element read into this list is parsed as a FrameParser.
		/// </summary>
		protected internal override BufferReader CreateItem()
		{
			FrameParser parser = new FrameParser();
			return parser as BufferReader;
		}
		
		static FrameParserFactory()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
