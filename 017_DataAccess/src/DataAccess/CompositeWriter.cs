namespace DataAccess
{
	/// <summary>
	/// A recipient of enveloped data (015's SignerInfo of its enveloped data): version, the
	/// recipient's certificate named by issuer and serial (version 0) or by its [0] key
	/// identifier (version 2), the key encryption algorithm and the encrypted key.
	/// </summary>
	internal sealed partial class CompositeWriter : MessageBase
	{
		internal DataRowWriter RowSection = new DataRowWriter();

		internal RecordWriter3 CipherWriter = new RecordWriter3();

		internal EncoderHolder HeaderWriter = new EncoderHolder();

		internal EncryptorFactory ArgumentWriter = new EncryptorFactory();

		internal EncoderHolder Emitter = new EncoderHolder();

		public CompositeWriter()
		{
			Length = 48;
			HeaderWriter.SetLength(128);
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			RowSection.WriteTo(content);
			if (RowSection.Value == 2)
			{
				HeaderWriter.WriteTo(content);
			}
			else
			{
				CipherWriter.WriteTo(content);
			}
			ArgumentWriter.WriteTo(content);
			Emitter.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = RowSection.ParseFrame(data, offset);
			if (!RowSection.IsDone)
			{
				return offset;
			}
			// Any other version names neither and goes on to the algorithm, as 015 reads it.
			if (RowSection.Value == 0 || RowSection.Value == 2)
			{
				MessageBase recipient = RowSection.Value == 0 ? (MessageBase)CipherWriter : HeaderWriter;
				offset = recipient.ParseFrame(data, offset);
				if (!recipient.IsDone)
				{
					return offset;
				}
			}
			offset = ArgumentWriter.ParseFrame(data, offset);
			if (!ArgumentWriter.IsDone)
			{
				return offset;
			}
			offset = Emitter.ParseFrame(data, offset);
			if (!Emitter.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
