namespace DataAccess
{
	/// <summary>
	/// A certificate or an extended certificate (015's CertificateChoice), as the certificate
	/// sets of signed data hold them. The first tag decides once: 160 the extended form, 48 a
	/// plain certificate.
	/// </summary>
	internal sealed class DigestBuilder : ContextHolder
	{
		internal SignerKey Certificate;

		internal ExtendedForm ExtendedCertificate;

		public override void WriteTo(ByteBuffer4 buffer)
		{
			if (Certificate != null)
			{
				Certificate.WriteTo(buffer);
			}
			else
			{
				ExtendedCertificate.WriteTo(buffer);
			}
		}

		public override int ParseFrame(byte[] data, int offset)
		{
			if (IsDone)
			{
				return offset;
			}
			if (Certificate == null && ExtendedCertificate == null)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				if (ReadByte(data, offset) == 160)
				{
					ExtendedCertificate = new ExtendedForm();
				}
				else
				{
					Certificate = new SignerKey();
				}
			}
			// The chosen form's header and state are copied, so the choice reads as an ordinary
			// element to the set it is in.
			MessageBase chosen = Certificate != null ? (MessageBase)Certificate : ExtendedCertificate;
			offset = chosen.ParseFrame(data, offset);
			Flags = chosen.Flags;
			Position = chosen.Position;
			Count = chosen.Count;
			IsDone = chosen.IsDone;
			return offset;
		}

		/// <summary>
		/// An extended certificate (015's ExtendedCertificateInfo): the versioned certificate with
		/// its attributes in Body, then the algorithm and signature over it.
		/// </summary>
		internal sealed class ExtendedForm : MessageBase
		{
			internal VersionedForm Body = new VersionedForm();

			internal EncryptorFactory Algorithm = new EncryptorFactory();

			internal ByteBlock Signature = new ByteBlock();

			public ExtendedForm()
			{
				Length = 160;
			}

			public override void WriteTo(ByteBuffer4 buffer)
			{
				ByteBuffer4 content = new ByteBuffer4();
				Body.WriteTo(content);
				Algorithm.WriteTo(content);
				Signature.WriteTo(content);
				content.WrapAs(Length);
				buffer.Append(content.ToArray());
			}

			protected internal override int ParseBody(byte[] data, int offset)
			{
				MessageBase[] parts = { Body, Algorithm, Signature };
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

		/// <summary>
		/// 015's VersionedCertificate: a version, the certificate and its attributes.
		/// </summary>
		internal sealed class VersionedForm : MessageBase
		{
			internal DataRowWriter Version = new DataRowWriter();

			internal SignerKey Certificate = new SignerKey();

			internal MessageBase Attributes = new MessageBase();

			public VersionedForm()
			{
				Length = 48;
				Attributes.SetReady(false);
			}

			public override void WriteTo(ByteBuffer4 buffer)
			{
				ByteBuffer4 content = new ByteBuffer4();
				Version.WriteTo(content);
				Certificate.WriteTo(content);
				Attributes.WriteTo(content);
				content.WrapAs(Length);
				buffer.Append(content.ToArray());
			}

			protected internal override int ParseBody(byte[] data, int offset)
			{
				MessageBase[] parts = { Version, Certificate, Attributes };
				for (int i = 0; i < parts.Length; i++)
				{
					offset = parts[i].ParseFrame(data, offset);
					if (!parts[i].IsDone)
					{
						return offset;
					}
				}
				Attributes.SyncLength();
				return ReadEscapedValue(data, offset);
			}
		}
	}
}
