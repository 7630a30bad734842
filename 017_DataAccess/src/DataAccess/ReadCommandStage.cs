namespace DataAccess
{
	/// <summary>
	/// The DSA domain parameters (Dss-Parms: p, q and g), a sequence of three integers written and
	/// parsed in order as Header, Body and Footer; RelayStage's twin for three parts.
	/// </summary>
	internal sealed class ReadCommandStage : MessageBase
	{
		internal ShortMessage Header = new ShortMessage();
		internal ShortMessage Body = new ShortMessage();
		internal ShortMessage Footer = new ShortMessage();

		public ReadCommandStage()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Header.WriteTo(content);
			Body.WriteTo(content);
			Footer.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			// Each part is parsed only once the one before it is complete, so partial data resumes
			// at the right part.
			offset = Header.ParseFrame(data, offset);
			if (!Header.IsDone)
			{
				return offset;
			}
			offset = Body.ParseFrame(data, offset);
			if (!Body.IsDone)
			{
				return offset;
			}
			offset = Footer.ParseFrame(data, offset);
			if (!Footer.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
