/*
 * Loads a certificate bundle into the inherited Entries list and looks certificates up in it. Open
 * turns a file name or a marker-armoured block into raw bytes and passes them to LoadBundle, which
 * makes one StoreEntry per certificate. FindIdentityByHash and GetSignerCertificate then work over
 * those entries. The static CreateSignedData and AddCertificate build such a bundle from scratch,
 * one certificate at a time.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class PfxStore : CertificateStore2, IKeyStore
	{
		protected internal PfxStore()
		{
		}

		public override void Open(int type, byte[] data, string password)
		{
			byte[] beginMarker;
			byte[] endMarker;
			// With type 11 the data bytes are the file name as text; the whole file is read in
			// DefaultBufferSize chunks and replaces data, and any read failure surfaces as
			// MailException 305.
			if (type == 11)
			{
				CommandDetector file = new CommandDetector(StringUtilities.ToText(data));
				if (!file.Exists())
				{
					throw new MailException(PlatformInfo.FileOpenError, "Could not open file (" + file.GetName() + ").");
				}
				ByteBuffer5 buffer = new ByteBuffer5();
				byte[] chunk = new byte[PlatformInfo.DefaultBufferSize];
				int read = 0;
				try
				{
					FileContentStream reader = new FileContentStream(file);
					while ((read = reader.ReadOrMinusOne(chunk)) > 0)
					{
						buffer.Append(chunk, 0, read);
					}
					reader.Close();
				}
				catch (Exception)
				{
					throw new MailException(305, "Could not read file (" + file.GetName() + ").");
				}
				data = buffer.ToArray();
			}
			beginMarker = StringUtilities.ToBytes("-----BEGIN PKCS7-----");
			endMarker = StringUtilities.ToBytes("-----END PKCS7-----");
			// Armoured input is cut down to the base64 text between the markers; any other input
			// goes to LoadBundle unchanged.
			if (ByteBuffer5.RegionMatches(beginMarker, 0, data, 0, beginMarker.Length))
			{
				int start = beginMarker.Length;
				while (start < data.Length && (data[start] == 13 || data[start] == 10))
				{
					start++;
				}
				int end = ByteBuffer5.IndexOf(data, endMarker);
				if (end < 0)
				{
					throw new MailException(0, "Cannot find '-----END PKCS7-----' in the P7B file.");
				}
				// Steps back from the end marker over line breaks: for the begin marker, CRLF,
				// ABCD, CRLF, end marker, start is 21+2=23, the end marker sits at 29, end falls
				// to 26, and 26-23+1=4 bytes are decoded.
				end--;
				while (end >= 0 && (data[end] == 13 || data[end] == 10))
				{
					end--;
				}
				data = StringUtilities.DecodeBase64(StringUtilities.CopyRange(data, start, end - start + 1));
			}
			LoadBundle(data);
		}

		private void LoadBundle(byte[] data)
		{
			TaggedContentInfo contentInfo = new TaggedContentInfo();
			contentInfo.j(data);
			object obj = contentInfo.ContentValue.Inner;
			if (!(obj is SignedDataContent))
			{
				throw new MailException(271, "Blob is not a correct PKCS7 structure.");
			}
			SignedDataContent signedData = (SignedDataContent)obj;
			for (int i = 0; i < signedData.Certificates.x(); i++)
			{
				StoreEntry entry = new StoreEntry();
				entry.Certificate = (ExtendedCertificateOrCertificate)signedData.Certificates.j(i);
				// Subject is filled from GetIssuerName, the same value FindIdentityByHash compares
				// names against.
				entry.Subject = CertificateStore2.GetIssuerName(entry.Certificate);
				Entries.Add(entry);
			}
		}

		/// <summary>
		/// Every entry is checked and later matches overwrite earlier ones: "*" ends on the last
		/// entry, an exact or normalized name match always replaces the current pick, a substring
		/// match counts only while nothing is picked yet, and a hash equal to the raw certificate
		/// bytes replaces it too. No match throws MailException 272; a match also sets the store's
		/// Subject and LastResult.
		/// </summary>
		public override CertificateInfo FindIdentityByHash(string name, byte[] hash)
		{
			StoreEntry found = null;
			for (int i = 0; i < Entries.v(); i++)
			{
				StoreEntry entry = (StoreEntry)Entries.v(i);
				string text = CertificateStore2.GetIssuerName(entry.Certificate);
				if (name.Equals("*"))
				{
					found = entry;
				}
				else if (StringUtilities.EqualsIgnoreCase(text, name) || StringUtilities.EqualsIgnoreCase(PemKeyHelper.NormalizeDistinguishedName(text), PemKeyHelper.NormalizeDistinguishedName(name)))
				{
					found = entry;
				}
				else if (found == null && (text.ToLower().IndexOf(name.ToLower()) > -1 || PemKeyHelper.NormalizeDistinguishedName(text).ToLower().IndexOf(PemKeyHelper.NormalizeDistinguishedName(name.ToLower())) > -1))
				{
					found = entry;
				}
				if (StringUtilities.AreEqual(hash, GetRawCertificate(entry.Certificate)))
				{
					found = entry;
				}
			}
			CertificateInfo info = new CertificateInfo();
			if (found != null)
			{
				Subject = CertificateStore2.GetIssuerName(found.Certificate);
				byte[] array = GetRawCertificate(found.Certificate);
				info.j(array);
				info.N(GetNotBefore(found.Certificate));
				info.s(GetNotAfter(found.Certificate));
				info.L(GetExtensions(found.Certificate));
				info.w(GetSubjectName(found.Certificate));
				info.i(found.Subject);
				info.y(GetSignatureAlgorithm(found.Certificate));
				info.Rj(GetVersionNumber(found.Certificate));
				info.RN(GetThumbprint(found.Certificate));
				info.Rs(GetKeyIdentifier(found.Certificate));
				info.RL(Subject);
				info.Rw(PemKeyHelper.DecryptToHex("MD5", array));
				info.Ri(PemKeyHelper.DecryptToHex("SHA1", array));
				info.Ry(PemKeyHelper.DecryptToHex("SHA256", array));
				info.hN(GetVersionLabel(found.Certificate));
				info.hj(found.Alias);
			}
			else
			{
				MailException ex = new MailException(272, "Cannot find specified certificate.");
				throw ex;
			}
			LastResult = info.A();
			return info;
		}

		/// <summary>
		/// Builds an empty wrapper whose inner SignedDataContent holds no certificates yet;
		/// AddCertificate then appends them.
		/// </summary>
		public static TaggedContentInfo CreateSignedData()
		{
			TaggedContentInfo obj = new TaggedContentInfo
			{
				ContentValue = new ExplicitTaggedValue()
			};
			SignedDataContent signedData = new SignedDataContent();
			obj.ContentValue.Inner = signedData;
			signedData.ContentInfo.ContentTypeOidField.h = "1.2.840.113549.1.7.1";
			signedData.ContentInfo.ContentTypeOidField.y(false);
			signedData.ContentInfo.ContentValue.y(false);
			obj.ContentTypeOidField.h = "1.2.840.113549.1.7.2";
			return obj;
		}

		public static void AddCertificate(TaggedContentInfo contentInfo, byte[] certificate)
		{
			if (contentInfo.ContentValue == null)
			{
				contentInfo.ContentValue = new ExplicitTaggedValue();
			}
			// The cast throws InvalidCastException if Inner holds another type; a missing inner
			// value is created with the same settings CreateSignedData uses.
			SignedDataContent signedData = (SignedDataContent)contentInfo.ContentValue.Inner;
			if (signedData == null)
			{
				signedData = new SignedDataContent();
				contentInfo.ContentValue.Inner = signedData;
				signedData.ContentInfo.ContentTypeOidField.h = "1.2.840.113549.1.7.1";
				signedData.ContentInfo.ContentTypeOidField.y(false);
				signedData.ContentInfo.ContentValue.y(false);
			}
			ExtendedCertificateOrCertificate choice = new ExtendedCertificateOrCertificate();
			Certificate3 parsed = new Certificate3();
			parsed.j(certificate);
			choice.CertificateChoice = parsed;
			signedData.Certificates.g(choice);
		}

		/// <summary>
		/// Picks the first entry whose subject is the issuer of another entry and whose issuer is
		/// no other entry's subject. For a chain where A issued B and B issued C, only A qualifies.
		/// Returns null with no entries, a single entry, no qualifying entry, or any exception.
		/// </summary>
		public byte[] GetSignerCertificate()
		{
			if (Entries.v() == 0)
			{
				return null;
			}
			try
			{
				string[] subjects = new string[Entries.v()];
				string[] issuers = new string[Entries.v()];
				for (int i = 0; i < Entries.v(); i++)
				{
					subjects[i] = GetSubjectName(((StoreEntry)Entries.v(i)).Certificate);
					issuers[i] = CertificateStore2.GetIssuerName(((StoreEntry)Entries.v(i)).Certificate);
				}
				for (int j = 0; j < Entries.v(); j++)
				{
					bool flag = false;
					bool flag2 = false;
					for (int k = 0; k < Entries.v(); k++)
					{
						// Comparing an entry with itself is skipped, so a self-issued certificate
						// does not rule itself out.
						if (k != j)
						{
							if (!flag && subjects[j].Equals(issuers[k]))
							{
								flag = true;
							}
							if (!flag2 && issuers[j].Equals(subjects[k]))
							{
								flag2 = true;
							}
						}
					}
					if (flag && !flag2)
					{
						return GetRawCertificate(((StoreEntry)Entries.v(j)).Certificate);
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
