namespace DataAccess
{
	/// <summary>
	/// An explicitly tagged element ([0] by default) around one inner element (015's TaggedValue):
	/// the caller names the inner type with DecodeWith, or sets Inner before writing.
	/// </summary>
	internal sealed class DelegatingReader : MessageBase
	{
		internal MessageBase Inner;

		public DelegatingReader()
		{
			Length = 160;
		}

		public DelegatingReader(int tag)
		{
			Length = tag;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Inner.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		/// <summary>
		/// The inner type is used only if no inner element is set yet, so a retried call keeps the
		/// partly parsed instance from before.
		/// </summary>
		public int DecodeWith(byte[] data, int offset, MessageBase inner)
		{
			if (Inner == null)
			{
				Inner = inner;
			}
			return ParseFrame(data, offset);
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			// Without a preset inner type, a generic element is read.
			if (Inner == null)
			{
				Inner = new MessageBase();
			}
			offset = Inner.ParseFrame(data, offset);
			if (!Inner.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
