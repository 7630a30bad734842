namespace DataAccess
{
	/// <summary>
	/// A shrouded key bag's encrypted private key info: the encryption algorithm with its
	/// parameters and the encrypted key.
	/// </summary>
	internal sealed partial class GuidFactory : MessageBase
	{
		internal EncryptorFactory EncryptionAlgorithm = new EncryptorFactory();

		internal EncoderHolder EncryptedData = new EncoderHolder();

		public GuidFactory()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			EncryptionAlgorithm.WriteTo(content);
			EncryptedData.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = EncryptionAlgorithm.ParseFrame(data, offset);
			if (!EncryptionAlgorithm.IsDone)
			{
				return offset;
			}
			offset = EncryptedData.ParseFrame(data, offset);
			if (!EncryptedData.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
