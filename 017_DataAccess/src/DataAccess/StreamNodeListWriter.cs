namespace DataAccess
{
	/// <summary>
	/// The signer infos of signed data (015's SignerInfoSet).
	/// </summary>
	internal sealed class StreamNodeListWriter : ContainerBase
	{
		public StreamNodeListWriter()
		{
			Length = 49;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((StreamNode)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new StreamNode();
		}
	}
}
