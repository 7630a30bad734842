namespace DataAccess
{
	/// <summary>
	/// A PKCS #12 authenticated safe: the content infos that hold its safe contents, plain or
	/// encrypted.
	/// </summary>
	internal sealed class CompositeNode : ContainerBase
	{
		public CompositeNode()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((PipelineStage)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new PipelineStage();
		}
	}
}
