namespace DataAccess
{
	/// <summary>
	/// The safe bags of a PKCS #12 safe contents, each a PacketCodec.
	/// </summary>
	internal sealed class KeyWriter : ContainerBase
	{
		public KeyWriter()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			for (int i = 0; i < Items.CountItems(); i++)
			{
				((PacketCodec)Items.GetValueAt(i)).WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override MessageBase CreateChild()
		{
			return new PacketCodec();
		}
	}
}
