namespace DataAccess
{
	using nsoftware.core;

	/// <summary>
	/// Enveloped data (015's SignedData, which holds the same fields): version, the recipients and
	/// the encrypted content, whose octets go to the data events when they are given.
	/// </summary>
	internal sealed class CompositeReader : MessageBase
	{
		internal DataRowWriter Writer = new DataRowWriter();

		internal RecipientList Visitor = new RecipientList();

		internal SectionReader Reader;

		public CompositeReader()
		{
			Length = 48;
			Reader = new SectionReader();
		}

		public CompositeReader(IDataEvents events)
		{
			Length = 48;
			Reader = new SectionReader(events);
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Writer.WriteTo(content);
			Visitor.WriteTo(content);
			Reader.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			MessageBase[] parts = { Writer, Visitor, Reader };
			for (int i = 0; i < parts.Length; i++)
			{
				offset = parts[i].ParseFrame(data, offset);
				if (!parts[i].IsDone)
				{
					return offset;
				}
			}
			return ReadEscapedValue(data, offset);
		}

		/// <summary>
		/// The recipients (015's SignerInfoSet), each a CompositeWriter.
		/// </summary>
		internal sealed class RecipientList : ContainerBase
		{
			public RecipientList()
			{
				Length = 49;
			}

			public override void WriteTo(ByteBuffer4 buffer)
			{
				ByteBuffer4 content = new ByteBuffer4();
				for (int i = 0; i < Items.CountItems(); i++)
				{
					((CompositeWriter)Items.GetValueAt(i)).WriteTo(content);
				}
				content.WrapAs(Length);
				buffer.Append(content.ToArray());
			}

			protected internal override MessageBase CreateChild()
			{
				return new CompositeWriter();
			}
		}
	}
}
