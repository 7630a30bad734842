namespace DataAccess
{
	/// <summary>
	/// A certificate's extensions, each a DataRow2.
	/// </summary>
	internal sealed class ValueBuilder : ContainerBase
	{
		public ValueBuilder()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((DataRow2)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new DataRow2();
		}
	}
}
