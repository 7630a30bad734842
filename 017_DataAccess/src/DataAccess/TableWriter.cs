namespace DataAccess
{
	/// <summary>
	/// A relative distinguished name (015's RelativeDistinguishedName): a set of attribute type
	/// and value pairs.
	/// </summary>
	internal sealed partial class TableWriter : ContainerBase
	{
		public TableWriter()
		{
			Length = 49;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((ConverterSequence)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new ConverterSequence();
		}
	}
}
