namespace DataAccess
{
	/// <summary>
	/// The attributes of a private key info (Pipeline keeps them under [0]), each a PairBuilder.
	/// </summary>
	internal sealed class SectionWriter : ContainerBase
	{
		public SectionWriter()
		{
			Length = 49;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((PairBuilder)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new PairBuilder();
		}
	}
}
