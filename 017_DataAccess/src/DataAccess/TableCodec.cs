namespace DataAccess
{
	/// <summary>
	/// Encrypted data, TypeRouter's twin: version and the encrypted content (Back), read whole.
	/// </summary>
	internal sealed partial class TableCodec : BufferReader
	{
		internal FixedReader Primary = new FixedReader();
		internal DisabledReader Back = new DisabledReader();

		public TableCodec()
		{
			this.Level = 48;
		}

		public override void Accept(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Primary.Accept(content);
			Back.Accept(content);
			content.ႠႰ(this.Level);
			buffer.ႠႨ(content.Serialize());
		}

		protected internal override int ReadTail(byte[] data, int offset)
		{
			offset = Primary.ReadValue(data, offset);
			if (!Primary.IsDone)
			{
				return offset;
			}
			offset = Back.ReadValue(data, offset);
			if (!Back.IsDone)
			{
				return offset;
			}
			return this.SkipBytes(data, offset);
		}
	}
}
