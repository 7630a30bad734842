namespace DataAccess
{
	/// <summary>
	/// A certificate's validity (015's AlgorithmPair): the two times, each a UTC or generalized
	/// time.
	/// </summary>
	internal sealed class ValidityPeriod : MessageBase
	{
		internal TokenBlock NotBefore = new TokenBlock();

		internal TokenBlock NotAfter = new TokenBlock();

		public ValidityPeriod()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			NotBefore.WriteTo(content);
			NotAfter.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = NotBefore.ParseFrame(data, offset);
			if (!NotBefore.IsDone)
			{
				return offset;
			}
			offset = NotAfter.ParseFrame(data, offset);
			if (!NotAfter.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
