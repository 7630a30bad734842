namespace DataAccess
{
	/// <summary>
	/// The signed part of a certificate (015's TbsCertificate). The explicit version, the two
	/// unique identifiers and the extensions are optional: each is read only when its tag comes
	/// next, and written only while it is active.
	/// </summary>
	internal sealed class CertificateBody : MessageBase
	{
		internal DelegatingReader Version = new DelegatingReader(160);

		internal ShortMessage SerialNumber = new ShortMessage();

		internal EncryptorFactory SignatureAlgorithm = new EncryptorFactory();

		internal DistinguishedName Issuer = new DistinguishedName();

		internal ValidityPeriod Validity = new ValidityPeriod();

		internal DistinguishedName Subject = new DistinguishedName();

		internal MessageCodec2 PublicKeyInfo = new MessageCodec2();

		internal MessageBase IssuerUniqueId = new MessageBase();

		internal MessageBase SubjectUniqueId = new MessageBase();

		internal MessageBase Extensions = new MessageBase();

		private bool versionChecked;

		private int optionalChecked;

		private int contentEnd = -1;

		public CertificateBody()
		{
			Length = 48;
			Version.Inner = new DataRowWriter();
			IssuerUniqueId.SetLength(161);
			SubjectUniqueId.SetLength(162);
			Extensions.SetLength(163);
			IssuerUniqueId.SetActive(false);
			SubjectUniqueId.SetActive(false);
			Extensions.SetActive(false);
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			if (Version.IsEnabled())
			{
				Version.WriteTo(content);
			}
			SerialNumber.WriteTo(content);
			SignatureAlgorithm.WriteTo(content);
			Issuer.WriteTo(content);
			Validity.WriteTo(content);
			Subject.WriteTo(content);
			PublicKeyInfo.WriteTo(content);
			MessageBase[] optional = { IssuerUniqueId, SubjectUniqueId, Extensions };
			for (int i = 0; i < optional.Length; i++)
			{
				if (optional[i].IsEnabled())
				{
					optional[i].WriteTo(content);
				}
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			if (contentEnd < 0)
			{
				contentEnd = offset + Count;
			}
			if (offset >= data.Length)
			{
				return offset;
			}
			if (!versionChecked)
			{
				Version.SetActive(ReadByte(data, offset) == 160);
				versionChecked = true;
			}
			if (Version.IsEnabled())
			{
				offset = Version.ParseFrame(data, offset);
				if (!Version.IsDone)
				{
					return offset;
				}
			}
			MessageBase[] parts = { SerialNumber, SignatureAlgorithm, Issuer, Validity, Subject, PublicKeyInfo };
			for (int i = 0; i < parts.Length; i++)
			{
				offset = parts[i].ParseFrame(data, offset);
				if (!parts[i].IsDone)
				{
					return offset;
				}
			}
			// Each optional field is looked for once, when its place comes: present when its tag is
			// next, absent when the content has ended. The count of fields already looked for lets
			// a resumed parse go on where it stopped.
			MessageBase[] optional = { IssuerUniqueId, SubjectUniqueId, Extensions };
			for (int i = 0; i < optional.Length; i++)
			{
				if (optionalChecked == i)
				{
					if (IsFinal ? offset + 1 >= data.Length : offset < contentEnd && offset >= data.Length)
					{
						return offset;
					}
					bool ended = IsFinal ? ReadByte(data, offset) == 0 && ReadByte(data, offset + 1) == 0 : offset >= contentEnd;
					optional[i].SetActive(!ended && ReadByte(data, offset) == 161 + i);
					optionalChecked++;
				}
				if (optional[i].IsEnabled())
				{
					offset = optional[i].ParseFrame(data, offset);
					if (!optional[i].IsDone)
					{
						return offset;
					}
				}
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
