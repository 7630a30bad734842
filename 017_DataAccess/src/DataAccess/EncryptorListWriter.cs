namespace DataAccess
{
	/// <summary>
	/// The digest algorithms of signed data (015's DigestAlgorithmIdentifierSet).
	/// </summary>
	internal sealed class EncryptorListWriter : ContainerBase
	{
		public EncryptorListWriter()
		{
			Length = 49;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((EncryptorFactory)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new EncryptorFactory();
		}
	}
}
