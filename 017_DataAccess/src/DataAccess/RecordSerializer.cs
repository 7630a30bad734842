namespace DataAccess
{
	/// <summary>
	/// The PKCS #12 password-based encryption parameters: the salt (HeaderWriter) and the iteration
	/// count (BodyWriter).
	/// </summary>
	internal sealed class RecordSerializer : MessageBase
	{
		internal EncoderHolder HeaderWriter = new EncoderHolder();

		internal DataRowWriter BodyWriter = new DataRowWriter();

		public RecordSerializer()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			HeaderWriter.WriteTo(content);
			BodyWriter.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = HeaderWriter.ParseFrame(data, offset);
			if (!HeaderWriter.IsDone)
			{
				return offset;
			}
			offset = BodyWriter.ParseFrame(data, offset);
			if (!BodyWriter.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
