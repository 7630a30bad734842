using System;

namespace App.Messaging
{
	/// <summary>
	/// A PKCS #7 certificate bundle (P7B): the certificates of a certs-only signed-data content,
	/// read from DER or from a "-----BEGIN PKCS7-----" block. Store type 11 names a file, 12 is the
	/// bundle itself.
	/// </summary>
	internal sealed class Pkcs12Store : PemKeyStore
	{
		internal Pkcs12Store()
		{
		}

		public override void Load(int format, byte[] data, string passphrase)
		{
			Passphrase = passphrase;
			this.Format = format;
			RawData = StringUtil2.CloneBytes(data);
			if (format == 11)
			{
				data = KeyCodec.ReadFileBytes(StringUtil2.DecodeUtf8(data));
			}
			byte[] beginMarker = StringUtil2.GetLatin1Bytes("-----BEGIN PKCS7-----");
			byte[] endMarker = StringUtil2.GetLatin1Bytes("-----END PKCS7-----");
			// PEM text: the body between the markers, without the line breaks around it, is
			// Base64; anything else is taken as DER.
			if (ByteBuffer4.StartsWith(data, beginMarker))
			{
				int start = beginMarker.Length;
				while (start < data.Length && (data[start] == 13 || data[start] == 10))
				{
					start++;
				}
				int end = ByteBuffer4.IndexOfFromStart(data, endMarker);
				if (end < 0)
				{
					throw new CodedException(0, "Cannot find '-----END PKCS7-----' in the P7B file.");
				}
				end--;
				while (end >= 0 && (data[end] == 13 || data[end] == 10))
				{
					end--;
				}
				data = StringUtil2.Decode(1, StringUtil2.CopyRange(data, start, end - start + 1));
			}
			LoadBundle(data);
		}

		private void LoadBundle(byte[] data)
		{
			EncapsulatedContent contentInfo = new EncapsulatedContent();
			contentInfo.DecodeFrom(data);
			Asn1SignedContent signedData = contentInfo.ExplicitContent.Inner as Asn1SignedContent;
			if (signedData == null)
			{
				throw new CodedException(271, "Blob is not a correct PKCS7 structure.");
			}
			for (int i = 0; i < signedData.Certificates.ChildCount(); i++)
			{
				CertificateEntry entry = new CertificateEntry();
				entry.Certificate = (CertificateChoice)signedData.Certificates.GetChild(i);
				entry.Alias = GetSubjectName(entry.Certificate);
				Entries.Add(entry);
			}
		}

		/// <summary>
		/// An empty signed-data content (1.2.840.113549.1.7.2) over an absent data content
		/// (1.2.840.113549.1.7.1), to which AddCertificate adds certificates.
		/// </summary>
		public static EncapsulatedContent CreateBundle()
		{
			EncapsulatedContent contentInfo = new EncapsulatedContent();
			contentInfo.ContentType.Value = "1.2.840.113549.1.7.2";
			contentInfo.ExplicitContent.Inner = CreateSignedData();
			return contentInfo;
		}

		public static void AddCertificate(EncapsulatedContent contentInfo, byte[] certificate)
		{
			Asn1SignedContent signedData = (Asn1SignedContent)contentInfo.ExplicitContent.Inner;
			if (signedData == null)
			{
				signedData = CreateSignedData();
				contentInfo.ExplicitContent.Inner = signedData;
			}
			Certificate parsed = new Certificate();
			parsed.DecodeFrom(certificate);
			CertificateChoice choice = new CertificateChoice();
			choice.Certificate = parsed;
			signedData.Certificates.AddChild(choice);
		}

		private static Asn1SignedContent CreateSignedData()
		{
			Asn1SignedContent signedData = new Asn1SignedContent();
			signedData.ContentInfo.ContentType.Value = "1.2.840.113549.1.7.1";
			signedData.ContentInfo.ExplicitContent.SetPresent(false);
			return signedData;
		}

		/// <summary>
		/// The certificate at the top of the bundle's chain: one that issued another entry and
		/// was issued by none. Null with fewer than two such entries or on any failure.
		/// </summary>
		public byte[] FindRootCertificate()
		{
			if (Entries.Size() == 0)
			{
				return null;
			}
			try
			{
				string[] subjects = new string[Entries.Size()];
				string[] issuers = new string[Entries.Size()];
				for (int i = 0; i < Entries.Size(); i++)
				{
					subjects[i] = GetSubjectName(((CertificateEntry)Entries.Get(i)).Certificate);
					issuers[i] = GetIssuerName(((CertificateEntry)Entries.Get(i)).Certificate);
				}
				for (int j = 0; j < Entries.Size(); j++)
				{
					bool issuedOther = false;
					bool issuedByOther = false;
					for (int k = 0; k < Entries.Size(); k++)
					{
						if (k != j)
						{
							if (!issuedOther && subjects[j].Equals(issuers[k]))
							{
								issuedOther = true;
							}
							if (!issuedByOther && issuers[j].Equals(subjects[k]))
							{
								issuedByOther = true;
							}
						}
					}
					if (issuedOther && !issuedByOther)
					{
						return GetCertificateData(((CertificateEntry)Entries.Get(j)).Certificate);
					}
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
