namespace DataAccess
{
	using nsoftware.core;

	/// <summary>
	/// The encrypted content of enveloped and encrypted data (015's ContentInfo of its enveloped
	/// data): content type, encryption algorithm and the [0] encrypted octets, which go to the
	/// data events as they are read when a listener is set.
	/// </summary>
	internal sealed partial class SectionReader : MessageBase
	{
		internal TextBlock ContentType = new TextBlock();

		internal EncryptorFactory ContentEncryptionAlgorithm = new EncryptorFactory();

		internal DataEventSink EncryptedContent;

		public SectionReader()
		{
			Length = 48;
			EncryptedContent = new DataEventSink();
			EncryptedContent.SetLength(128);
		}

		public SectionReader(IDataEvents events)
		{
			Length = 48;
			EncryptedContent = new DataEventSink(events);
			EncryptedContent.SetLength(128);
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			ContentType.WriteTo(content);
			ContentEncryptionAlgorithm.WriteTo(content);
			EncryptedContent.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			MessageBase[] parts = { ContentType, ContentEncryptionAlgorithm, EncryptedContent };
			for (int i = 0; i < parts.Length; i++)
			{
				offset = parts[i].ParseFrame(data, offset);
				if (!parts[i].IsDone)
				{
					return offset;
				}
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
