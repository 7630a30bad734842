namespace DataAccess
{
	/// <summary>
	/// SecondaryRouter's twin: version, the algorithm (read whole) and the content info, whose
	/// content gets the options.
	/// </summary>
	internal sealed partial class ChainedCodec : BufferReader
	{
		internal FixedReader Primary = new FixedReader();
		internal DisabledReader Filter = new DisabledReader();
		internal PipelineEncoder Secondary = new PipelineEncoder();

		public ChainedCodec()
		{
			this.Level = 48;
		}

		public ChainedCodec(CodecOptions options)
		{
			this.Level = 48;
			Secondary = new PipelineEncoder(options);
		}

		public override void Accept(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Primary.Accept(content);
			Filter.Accept(content);
			Secondary.Accept(content);
			content.ႠႰ(this.Level);
			buffer.ႠႨ(content.Serialize());
		}

		protected internal override int ReadTail(byte[] data, int offset)
		{
			BufferReader[] parts = { Primary, Filter, Secondary };
			for (int i = 0; i < parts.Length; i++)
			{
				offset = parts[i].ReadValue(data, offset);
				if (!parts[i].IsDone)
				{
					return offset;
				}
			}
			return this.SkipBytes(data, offset);
		}
	}
}
