namespace App.Messaging
{
	/// <summary>
	/// A DigestInfo: a SEQUENCE of the digest algorithm and the digest octets (PKCS#1, and the MAC
	/// of a PKCS#12 store).
	/// </summary>
	internal sealed class ContentWrapper : AlgorithmParams
	{
		internal AlgorithmIdentifier Algorithm = new AlgorithmIdentifier();

		internal OctetStringElement Digest = new OctetStringElement();

		public ContentWrapper()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Algorithm.Write(writer);
			Digest.Write(writer);
			writer.WrapWithTag(Tag);
			output.Append(writer.GetBytes());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Algorithm.Decode(data, offset);
			if (!Algorithm.IsDecoded)
			{
				return offset;
			}
			offset = Digest.Decode(data, offset);
			if (!Digest.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}
}
