namespace DataAccess
{
	/// <summary>
	/// A certificate's issuer and serial number, which name a signer or a recipient (015's
	/// IssuerAndValue).
	/// </summary>
	internal sealed class RecordWriter3 : MessageBase
	{
		internal DistinguishedName Issuer = new DistinguishedName();

		internal ShortMessage SerialNumber = new ShortMessage();

		public RecordWriter3()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Issuer.WriteTo(content);
			SerialNumber.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = Issuer.ParseFrame(data, offset);
			if (!Issuer.IsDone)
			{
				return offset;
			}
			offset = SerialNumber.ParseFrame(data, offset);
			if (!SerialNumber.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
