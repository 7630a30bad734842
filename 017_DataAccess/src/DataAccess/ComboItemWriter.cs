namespace DataAccess
{
	/// <summary>
	/// The certificates of signed data (015's ExtendedCertificateChoicesSet), each a DigestBuilder;
	/// signed data keeps them under the [0] tag.
	/// </summary>
	internal sealed class ComboItemWriter : ContainerBase
	{
		public ComboItemWriter()
		{
			Length = 49;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((DigestBuilder)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new DigestBuilder();
		}
	}
}
