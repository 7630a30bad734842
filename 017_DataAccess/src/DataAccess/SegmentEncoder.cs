namespace DataAccess
{
	/// <summary>
	/// Enveloped data, CompositeReader's twin: version, the recipients and the encrypted content,
	/// the last two read whole.
	/// </summary>
	internal sealed partial class SegmentEncoder : BufferReader
	{
		internal FixedReader Writer = new FixedReader();
		internal DisabledReader Visitor = new DisabledReader();
		internal DisabledReader Reader = new DisabledReader();

		public SegmentEncoder()
		{
			this.Level = 48;
		}

		public SegmentEncoder(CodecOptions options)
		{
			this.Level = 48;
		}

		public override void Accept(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Writer.Accept(content);
			Visitor.Accept(content);
			Reader.Accept(content);
			content.ႠႰ(this.Level);
			buffer.ႠႨ(content.Serialize());
		}

		protected internal override int ReadTail(byte[] data, int offset)
		{
			BufferReader[] parts = { Writer, Visitor, Reader };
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
