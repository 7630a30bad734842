namespace DataAccess
{
	/// <summary>
	/// The relative names of a distinguished name in order (015's RdnSequence).
	/// </summary>
	internal sealed class NameSequence : ContainerBase
	{
		public NameSequence()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((TableWriter)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new TableWriter();
		}
	}
}
