namespace DataAccess
{
	/// <summary>
	/// An RSA private key (015's RsaPrivateKey2): version, then modulus (Name), public exponent
	/// (Address), private exponent (Phone), the two primes (Email, Notes), the two exponents (Extra,
	/// Items) and the coefficient (Summary).
	/// </summary>
	internal sealed class RecordWriter4 : MessageBase
	{
		internal DataRowWriter Version = new DataRowWriter();

		internal ShortMessage Name = new ShortMessage();

		internal ShortMessage Address = new ShortMessage();

		internal ShortMessage Phone = new ShortMessage();

		internal ShortMessage Email = new ShortMessage();

		internal ShortMessage Notes = new ShortMessage();

		internal ShortMessage Extra = new ShortMessage();

		internal ShortMessage Items = new ShortMessage();

		internal ShortMessage Summary = new ShortMessage();

		public RecordWriter4()
		{
			Length = 48;
		}

		private MessageBase[] Parts()
		{
			return new MessageBase[] { Version, Name, Address, Phone, Email, Notes, Extra, Items, Summary };
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			foreach (MessageBase part in Parts())
			{
				part.WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			foreach (MessageBase part in Parts())
			{
				offset = part.ParseFrame(data, offset);
				if (!part.IsDone)
				{
					return offset;
				}
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
