namespace DataAccess
{
	/// <summary>
	/// An explicitly tagged element around one inner element (Ⴄ), DelegatingReader's twin: the
	/// caller names the inner type with ReadInto, or sets Ⴄ before writing.
	/// </summary>
	internal sealed class WidthEncoder : BufferReader
	{
		internal BufferReader Ⴄ;

		public WidthEncoder(int tag)
		{
			this.Level = tag;
		}

		public override void Accept(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			this.Ⴄ.Accept(content);
			content.ႠႰ(this.Level);
			buffer.ႠႨ(content.Serialize());
		}

		/// <summary>
		/// The inner type is used only if no inner element is set yet, so a retried call keeps the
		/// partly read instance from before.
		/// </summary>
		public int ReadInto(byte[] data, int offset, BufferReader inner)
		{
			if (this.Ⴄ == null)
			{
				this.Ⴄ = inner;
			}
			return this.ReadValue(data, offset);
		}

		protected internal override int ReadTail(byte[] data, int offset)
		{
			// Without a preset inner type, any element is read.
			if (this.Ⴄ == null)
			{
				this.Ⴄ = new DisabledReader();
			}
			offset = this.Ⴄ.ReadValue(data, offset);
			if (!this.Ⴄ.IsDone)
			{
				return offset;
			}
			return this.SkipBytes(data, offset);
		}
	}
}
