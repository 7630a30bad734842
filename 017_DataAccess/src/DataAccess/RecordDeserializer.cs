namespace DataAccess
{
	/// <summary>
	/// A certificate bag: the certificate type's identifier in HeaderReader and, under the [0]
	/// tag, the octets of the certificate (a DoubleConverter).
	/// </summary>
	internal sealed class RecordDeserializer : MessageBase
	{
		internal TextBlock HeaderReader = new TextBlock();

		internal DelegatingReader BodyBuffer = new DelegatingReader(160);

		public RecordDeserializer()
		{
			Length = 48;
			BodyBuffer.Inner = new DoubleConverter();
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			HeaderReader.WriteTo(content);
			BodyBuffer.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = HeaderReader.ParseFrame(data, offset);
			if (!HeaderReader.IsDone)
			{
				return offset;
			}
			offset = BodyBuffer.ParseFrame(data, offset);
			if (!BodyBuffer.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}

	/// <summary>
	/// The octets of a bag's certificate.
	/// </summary>
	internal sealed class DoubleConverter : EncoderHolder
	{
	}
}
