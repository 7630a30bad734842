namespace DataAccess
{
	/// <summary>
	/// An X.509 certificate (015's Certificate): the signed part, the signature algorithm and the
	/// signature bits. Encoded bytes set in RawData are written out as they are.
	/// </summary>
	internal sealed class SignerKey : MessageBase
	{
		internal byte[] RawData;

		internal CertificateBody Content = new CertificateBody();

		internal EncryptorFactory SignatureAlgorithm = new EncryptorFactory();

		internal ByteBlock SignatureValue = new ByteBlock();

		public SignerKey()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			if (RawData != null)
			{
				buffer.Append(RawData);
				return;
			}
			ByteBuffer4 content = new ByteBuffer4();
			Content.WriteTo(content);
			SignatureAlgorithm.WriteTo(content);
			SignatureValue.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = Content.ParseFrame(data, offset);
			if (!Content.IsDone)
			{
				return offset;
			}
			offset = SignatureAlgorithm.ParseFrame(data, offset);
			if (!SignatureAlgorithm.IsDone)
			{
				return offset;
			}
			offset = SignatureValue.ParseFrame(data, offset);
			if (!SignatureValue.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
