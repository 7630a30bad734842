namespace DataAccess
{
	/// <summary>
	/// A certificate extension: its identifier, the critical flag (a BOOLEAN written only while
	/// active) and the value's octets.
	/// </summary>
	internal sealed class DataRow2 : MessageBase
	{
		internal TextBlock Identifier = new TextBlock();

		internal MessageBase Critical = new MessageBase();

		internal EncoderHolder Value = new EncoderHolder();

		private bool criticalChecked;

		public DataRow2()
		{
			Length = 48;
			Critical.SetLength(1);
			Critical.SetActive(false);
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Identifier.WriteTo(content);
			if (Critical.IsEnabled())
			{
				Critical.WriteTo(content);
			}
			Value.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = Identifier.ParseFrame(data, offset);
			if (!Identifier.IsDone)
			{
				return offset;
			}
			if (!criticalChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				Critical.SetActive(ReadByte(data, offset) == 1);
				criticalChecked = true;
			}
			if (Critical.IsEnabled())
			{
				offset = Critical.ParseFrame(data, offset);
				if (!Critical.IsDone)
				{
					return offset;
				}
			}
			offset = Value.ParseFrame(data, offset);
			if (!Value.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
