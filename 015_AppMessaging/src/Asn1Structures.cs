/*
 * Maps ASN.1 structures onto classes that write themselves as tag-length-value encodings and read
 * themselves field by field from a byte array. The file also holds a few async-result and
 * dictionary helpers. Each structure's Write encodes its fields in order into a fresh Asn1Writer,
 * wraps them under its own tag with SetExplicitTag and appends the block to the caller's writer,
 * so nested types compose through their children's Write calls. DecodeContents reads the fields in
 * the same order, passing each returned offset to the next field, and stops at the first field
 * whose Decoded flag stays false. Optional fields are found by peeking the next tag once and
 * caching the answer in a checked flag. Collection types check each child's type on write and
 * supply new children through CreateChild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;

namespace App.Messaging
{
	/// <summary>
	/// Signer record framed as a SEQUENCE (tag 48): version, issuer and serial, digest algorithm,
	/// optional [0] signed attributes, signature algorithm, signature bytes and optional [1]
	/// unsigned attributes.
	/// </summary>
	internal sealed class SignerInfo4 : AlgorithmParams
	{
		/// <summary>
		/// Set once the presence of SignedAttributes has been decided from the peeked tag, so later
		/// decode calls do not peek again.
		/// </summary>
		private bool signedAttributesChecked;

		/// <summary>
		/// Caches the presence decision for UnsignedAttributes in the same way.
		/// </summary>
		private bool unsignedAttributesChecked;

		internal VersionNumber Version = new VersionNumber();

		internal IssuerAndValue IssuerAndSerial = new IssuerAndValue();

		internal DigestAlgorithmIdentifier DigestAlgorithm = new DigestAlgorithmIdentifier();

		internal AttributeSet SignedAttributes = new AttributeSet();

		internal AlgorithmIdentifier SignatureAlgorithm = new DigestAlgorithmIdentifier();

		internal EmptyOctets Signature = new EmptyOctets();

		internal Asn1OptionalField UnsignedAttributes = new Asn1OptionalField();

		public SignerInfo4()
		{
			base.Tag = 48;
			// Both optional fields start absent. Decoding turns one on only when its context tag
			// is seen, and code that builds a record must call SetPresent(true) to have it
			// written. Tags 160 and 161 are the constructed context tags [0] and [1].
			SignedAttributes.SetPresent(false);
			UnsignedAttributes.SetPresent(false);
			SignedAttributes.Tag = 160;
			UnsignedAttributes.Tag = 161;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Version.Write(writer);
			IssuerAndSerial.Write(writer);
			DigestAlgorithm.Write(writer);
			if (SignedAttributes.IsPresent())
			{
				// Forcing tag 160 here means the output always carries [0], whatever tag the field
				// held before.
				SignedAttributes.SetTag(160);
				SignedAttributes.Write(writer);
			}
			SignatureAlgorithm.Write(writer);
			Signature.Write(writer);
			if (UnsignedAttributes.IsPresent())
			{
				UnsignedAttributes.SetTag(161);
				UnsignedAttributes.Write(writer);
			}
			// Fields are collected in a separate writer and framed under the record's tag only
			// after all of them are written, then passed to output as one encoded block.
			writer.SetExplicitTag(base.Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			// Each required field returns the offset after the bytes it consumed, and an undecoded
			// field ends the method early with that offset.
			offset = Version.Decode(data, offset);
			if (!Version.Decoded)
			{
				return offset;
			}
			offset = IssuerAndSerial.Decode(data, offset);
			if (!IssuerAndSerial.Decoded)
			{
				return offset;
			}
			offset = DigestAlgorithm.Decode(data, offset);
			if (!DigestAlgorithm.Decoded)
			{
				return offset;
			}
			// If the data ends where the signed attributes could start, the method returns before
			// setting the checked flag. The presence test then runs on a later call instead of
			// treating the field as absent.
			if (!signedAttributesChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadSignedAttrsTag(data, offset);
			}
			if (SignedAttributes.IsPresent())
			{
				offset = SignedAttributes.Decode(data, offset);
			}
			offset = SignatureAlgorithm.Decode(data, offset);
			if (!SignatureAlgorithm.Decoded)
			{
				return offset;
			}
			offset = Signature.Decode(data, offset);
			if (!Signature.Decoded)
			{
				return offset;
			}
			// Unsigned attributes are looked for only when bytes remain after the signature. At
			// the end of the data the field keeps its current presence state.
			if (offset < data.Length)
			{
				if (!unsignedAttributesChecked)
				{
					ReadUnsignedAttrsTag(data, offset);
				}
				if (UnsignedAttributes.IsPresent())
				{
					offset = UnsignedAttributes.Decode(data, offset);
				}
			}
			// CompleteDecode is reached only after every required field has decoded.
			offset = CompleteDecode(data, offset);
			return offset;
		}

		protected internal void ReadSignedAttrsTag(byte[] data, int offset)
		{
			// This is an exact match: only a constructed [0] tag (160) counts as signed
			// attributes.
			if (PeekTag(data, offset) == 160)
			{
				SignedAttributes.SetPresent(true);
			}
			else
			{
				SignedAttributes.SetPresent(false);
			}
			signedAttributesChecked = true;
		}

		protected internal void ReadUnsignedAttrsTag(byte[] data, int offset)
		{
			// This is a masked test: any tag with both the 0x80 and 0x20 bits set passes. For
			// example, 0xA1 & 0xA0 = 0xA0 marks the field present, while 0x04 gives 0x00 and marks
			// it absent.
			if ((PeekTag(data, offset) & 0xA0) == 160)
			{
				UnsignedAttributes.SetPresent(true);
			}
			else
			{
				UnsignedAttributes.SetPresent(false);
			}
			unsignedAttributesChecked = true;
		}
	}
	/// <summary>
	/// SET OF signer records, using the SET tag 49.
	/// </summary>
	internal sealed class SignerInfoSet4 : ConstructedElement
	{
		
		public SignerInfoSet4()
		{
			Tag = 49;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			for (int i = 0; i < Children.GetCount(); i++)
			{
				// Every child must be a SignerInfo4. Any other type throws code 222 before
				// anything is passed to output.
				if (!(Children.GetItem(i) is SignerInfo4))
				{
					throw new CodedException(222, "Type validation error in SignerInfos.");
				}
				((SignerInfo4)Children.GetItem(i)).Write(writer);
			}
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		/// <summary>
		/// Returns the element type this set holds: a new SignerInfo4 for each child.
		/// </summary>
		protected internal override AlgorithmParams CreateChild()
		{
			return new SignerInfo4();
		}
	}
	/// <summary>
	/// Signed-data body as a SEQUENCE: version, digest algorithm set, encapsulated content,
	/// optional [0] certificates, optional [1] CRLs and the signer set.
	/// </summary>
	internal sealed class Asn1SignedContent : AlgorithmParams
	{
		private bool certificatesChecked;

		private bool crlsChecked;

		internal VersionNumber Version = new VersionNumber();

		internal DigestAlgorithmIdentifierSet DigestAlgorithms = new DigestAlgorithmIdentifierSet();

		internal EncapsulatedContent ContentInfo = new EncapsulatedContent();

		internal ExtendedCertificateChoicesSet Certificates = new ExtendedCertificateChoicesSet();

		internal Asn1OptionalField Crls = new Asn1OptionalField();

		internal SignerInfoSet4 SignerInfos = new SignerInfoSet4();

		public Asn1SignedContent()
		{
			Tag = 48;
			Certificates.Tag = 160;
			Crls.SetPresent(false);
		}

		/// <summary>
		/// This overload builds ContentInfo around the given sink, replacing the instance made by
		/// the field initializer. The rest of the setup matches the parameterless constructor.
		/// </summary>
		public Asn1SignedContent(IDecryptSink sink)
		{
			ContentInfo = new EncapsulatedContent(sink);
			Tag = 48;
			Certificates.Tag = 160;
			Crls.SetPresent(false);
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			// The version is forced to 1 on every write, whatever value was decoded or assigned.
			Version.Value = 1;
			Version.Write(writer);
			DigestAlgorithms.Write(writer);
			ContentInfo.Write(writer);
			// Each optional part is written only when marked present, and is retagged first so it
			// carries [0] or [1].
			if (Certificates.IsPresent())
			{
				Certificates.SetTag(160);
				Certificates.Write(writer);
			}
			if (Crls.IsPresent())
			{
				Crls.SetTag(161);
				Crls.Write(writer);
			}
			SignerInfos.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Version.Decode(data, offset);
			if (!Version.Decoded)
			{
				return offset;
			}
			offset = DigestAlgorithms.Decode(data, offset);
			if (!DigestAlgorithms.Decoded)
			{
				return offset;
			}
			offset = ContentInfo.Decode(data, offset);
			if (!ContentInfo.Decoded)
			{
				return offset;
			}
			// At the end of the data, returning before the check leaves the flag false so presence
			// is tested again later. In that case SignerInfos is not read and CompleteDecode is
			// not called.
			if (!certificatesChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadCertificatesTag(data, offset);
			}
			if (Certificates.IsPresent())
			{
				offset = Certificates.Decode(data, offset);
			}
			// CRLs get the same end-of-data handling: the method returns before the signer set
			// when nothing follows the certificates.
			if (!crlsChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadCrlsTag(data, offset);
			}
			if (Crls.IsPresent())
			{
				offset = Crls.Decode(data, offset);
			}
			// The signer set is required and is read from whatever offset the optional parts left.
			offset = SignerInfos.Decode(data, offset);
			if (!SignerInfos.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}

		private void ReadCertificatesTag(byte[] data, int offset)
		{
			// Only an exact constructed [0] tag (160) marks certificates present.
			if (PeekTag(data, offset) == 160)
			{
				Certificates.SetPresent(true);
			}
			else
			{
				Certificates.SetPresent(false);
			}
			certificatesChecked = true;
		}

		private void ReadCrlsTag(byte[] data, int offset)
		{
			// Only an exact constructed [1] tag (161) marks CRLs present.
			if (PeekTag(data, offset) == 161)
			{
				Crls.SetPresent(true);
			}
			else
			{
				Crls.SetPresent(false);
			}
			crlsChecked = true;
		}
	}
	/// <summary>
	/// OctetStringElement subtype with no added behavior, used as the second field of
	/// ContentInfoEnvelope.
	/// </summary>
	internal sealed class NullValue2 : OctetStringElement
	{
		
		public NullValue2()
		{
		}
	}
	/// <summary>
	/// Two-field SEQUENCE: an identifier followed by a NullValue2 value, both required when
	/// decoding.
	/// </summary>
	internal sealed class ContentInfoEnvelope : AlgorithmParams
	{
		internal DigestAlgorithmIdentifier ContentTypeId = new DigestAlgorithmIdentifier();

		internal NullValue2 NullParameters = new NullValue2();

		public ContentInfoEnvelope()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			ContentTypeId.Write(writer);
			NullParameters.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = ContentTypeId.Decode(data, offset);
			if (!ContentTypeId.Decoded)
			{
				return offset;
			}
			offset = NullParameters.Decode(data, offset);
			if (!NullParameters.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// Identifier subtype with no added behavior, used as the second field of
	/// Asn1CompressedContent.
	/// </summary>
	internal sealed class DigestOid : AlgorithmIdentifier
	{
		public DigestOid()
		{
		}
	}
	/// <summary>
	/// SEQUENCE of a VersionNumber held in AlgorithmOid, a DigestOid held in AlgorithmParameters
	/// and an encapsulated content, all required.
	/// </summary>
	internal sealed class Asn1CompressedContent : AlgorithmParams
	{
		internal VersionNumber AlgorithmOid = new VersionNumber();

		internal DigestOid AlgorithmParameters = new DigestOid();

		internal EncapsulatedContent OptionalData = new EncapsulatedContent();

		public Asn1CompressedContent()
		{
			Tag = 48;
		}

		/// <summary>
		/// This sink overload rebuilds OptionalData around the sink after the field initializer has
		/// created a default one.
		/// </summary>
		public Asn1CompressedContent(IDecryptSink sink)
		{
			Tag = 48;
			OptionalData = new EncapsulatedContent(sink);
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			AlgorithmOid.Write(writer);
			AlgorithmParameters.Write(writer);
			OptionalData.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = AlgorithmOid.Decode(data, offset);
			if (!AlgorithmOid.Decoded)
			{
				return offset;
			}
			offset = AlgorithmParameters.Decode(data, offset);
			if (!AlgorithmParameters.Decoded)
			{
				return offset;
			}
			offset = OptionalData.Decode(data, offset);
			if (!OptionalData.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// OCTET STRING (tag 4) whose content is not parsed.
	/// </summary>
	internal sealed class OctetString : AlgorithmParams
	{
		
		public OctetString()
		{
			Tag = 4;
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			// The content is skipped: the element is marked decoded and the offset moves past
			// Length bytes. For example, offset 20 with Length 16 returns 36.
			Decoded = true;
			return offset + Length;
		}
	}
	/// <summary>
	/// SEQUENCE of a version followed by a ContentInfo, both required.
	/// </summary>
	internal sealed class Asn1PlainContent : AlgorithmParams
	{
		internal VersionNumber Version = new VersionNumber();

		internal ContentInfo Algorithm = new ContentInfo();

		public Asn1PlainContent()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Version.Write(writer);
			Algorithm.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Version.Decode(data, offset);
			if (!Version.Decoded)
			{
				return offset;
			}
			offset = Algorithm.Decode(data, offset);
			if (!Algorithm.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// SEQUENCE of a content-type identifier followed by an octet string, both required.
	/// </summary>
	internal class EncryptedPrivateKeyInfo : AlgorithmParams
	{
		internal ContentTypeOid2 ContentTypeValue = new ContentTypeOid2();

		internal OctetStringElement ContentValue = new OctetStringElement();

		public EncryptedPrivateKeyInfo()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			ContentTypeValue.Write(writer);
			ContentValue.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = ContentTypeValue.Decode(data, offset);
			if (!ContentTypeValue.Decoded)
			{
				return offset;
			}
			offset = ContentValue.Decode(data, offset);
			if (!ContentValue.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	internal sealed class ContentTypeOid2 : AlgorithmIdentifier
	{
		public ContentTypeOid2()
		{
		}
	}
	/// <summary>
	/// Extension entry: an identifier, an optional BOOLEAN (tag 1) critical flag, then the
	/// octet-string value.
	/// </summary>
	internal sealed class Extension : AlgorithmParams
	{
		/// <summary>
		/// Caches the decision on whether the critical flag is present.
		/// </summary>
		private bool criticalChecked;

		internal ObjectIdentifierElement ExtensionId = new ObjectIdentifierElement();

		internal AlgorithmParams Critical = new AlgorithmParams();

		internal OctetStringElement ExtensionValue = new OctetStringElement();

		public Extension()
		{
			Tag = 48;
			// Critical is a generic element given the BOOLEAN tag 1. Its presence is left to
			// decoding or to the caller.
			Critical.SetTag(1);
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			ExtensionId.Write(writer);
			// The flag is left out of the encoding unless it is marked present.
			if (Critical.IsPresent())
			{
				Critical.Write(writer);
			}
			ExtensionValue.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = ExtensionId.Decode(data, offset);
			if (!ExtensionId.Decoded)
			{
				return offset;
			}
			// At the end of the data the method returns before deciding presence, which leaves
			// criticalChecked false.
			if (!criticalChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadCriticalTag(data, offset);
			}
			if (Critical.IsPresent())
			{
				offset = Critical.Decode(data, offset);
			}
			// The value is required whether or not the critical flag was found.
			offset = ExtensionValue.Decode(data, offset);
			if (!ExtensionValue.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}

		private void ReadCriticalTag(byte[] data, int offset)
		{
			// Only a next tag of exactly 1 is taken as the critical flag. Any other tag is left
			// for ExtensionValue to read.
			if (PeekTag(data, offset) == 1)
			{
				Critical.SetPresent(true);
			}
			else
			{
				Critical.SetPresent(false);
			}
			criticalChecked = true;
		}
	}
	/// <summary>
	/// SEQUENCE OF Extension entries.
	/// </summary>
	internal sealed class Extensions : ConstructedElement
	{
		
		public Extensions()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			for (int i = 0; i < Children.GetCount(); i++)
			{
				// Any child other than an Extension aborts the write with code 222.
				if (!(Children.GetItem(i) is Extension))
				{
					throw new CodedException(222, "Type validation error in Extensions.");
				}
				((Extension)Children.GetItem(i)).Write(writer);
			}
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override AlgorithmParams CreateChild()
		{
			return new Extension();
		}
	}
	/// <summary>
	/// SEQUENCE OF GeneralName2 entries.
	/// </summary>
	internal sealed class GeneralNames : ConstructedElement
	{
		
		public GeneralNames()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			for (int i = 0; i < Children.GetCount(); i++)
			{
				// Any child other than a GeneralName2 aborts the write with code 222.
				if (!(Children.GetItem(i) is GeneralName2))
				{
					throw new CodedException(222, "Type validation error in Extensions.");
				}
				((GeneralName2)Children.GetItem(i)).Write(writer);
			}
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override AlgorithmParams CreateChild()
		{
			return new GeneralName2();
		}
	}
	/// <summary>
	/// One alternative of a name choice, held as text. The low four bits of Tag select the
	/// alternative and how it is encoded.
	/// </summary>
	internal sealed class GeneralName2 : AlgorithmParams
	{
		/// <summary>
		/// Alternative number, taken from the low nibble of the tag on both write and decode.
		/// </summary>
		internal int TagNumber;

		/// <summary>
		/// Text of the name: a plain string for alternatives 1, 2 and 6, a dotted four-part address
		/// for 7, and for 0 the string read from a recognized other-name.
		/// </summary>
		internal string TextValue = "";

		public GeneralName2()
		{
			// Tag 160 has low nibble 0, so Write throws until Tag is set to an alternative it
			// handles, such as 0x82.
			Tag = 160;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			// The writer's tag is set before the content is added, so the element is emitted under
			// its own Tag value, for example 0x87 for an address.
			writer.SetExplicitTag(Tag);
			TagNumber = Tag & 0xF;
			int tagNumber = Tag & 0xF;
			switch (tagNumber)
			{
			case 1:
			case 2:
			case 6:
				// Alternatives 1, 2 and 6 are written as the Latin-1 bytes of TextValue.
				writer.WriteRaw(StringUtil2.GetLatin1Bytes(TextValue));
				break;
			case 7:
			{
				// Alternative 7 needs exactly four dot-separated parts; any other count throws.
				string[] parts = StringUtil2.Split(TextValue, ".");
				if (parts.Length != 4)
				{
					throw new CodedException(TextValue + " not supported");
				}
				// Each part is reduced to its low byte, so "300" becomes 44 (300 & 0xFF). A
				// non-numeric part makes int.Parse throw.
				byte[] address = new byte[4]
				{
					(byte)((int.Parse(parts[0]) & 0xFF) & 0xFF),
					(byte)((int.Parse(parts[1]) & 0xFF) & 0xFF),
					(byte)((int.Parse(parts[2]) & 0xFF) & 0xFF),
					(byte)((int.Parse(parts[3]) & 0xFF) & 0xFF)
				};
				writer.WriteRaw(address);
				break;
			}
			// Any other alternative, including 0 (other-name), cannot be written and throws.
			default:
				throw new CodedException("SubjectAltName:" + Tag + " not supported.");
			}
			output.WriteEncoded(writer.EncodeToResult());
		}

		/// <summary>
		/// Overrides the whole Decode rather than DecodeContents. It picks the inner element type
		/// from the peeked tag and lets that element read both header and content.
		/// </summary>
		public override int Decode(byte[] data, int offset)
		{
			// At or past the end of the data nothing is read and the offset is returned unchanged.
			if (offset >= data.Length)
			{
				return offset;
			}
			int start = offset;
			AlgorithmParams element = null;
			// Only the low nibble chooses the element. 0 gives an OtherName, 1, 2 and 6 give IA5
			// strings, 7 gives an octet string, and any other value falls back to a generic
			// element whose content is kept raw.
			int tagNumber = PeekTag(data, offset) & 0xF;
			TagNumber = tagNumber;
			switch (tagNumber)
			{
			case 0:
				element = new OtherName();
				break;
			case 1:
				element = new Ia5StringElement();
				break;
			case 2:
				element = new Ia5StringElement();
				break;
			case 6:
				element = new Ia5StringElement();
				break;
			case 7:
				element = new OctetStringElement();
				break;
			default:
				element = new AlgorithmParams();
				break;
			}
			// Tag is normalized to the context-specific form of the decoded alternative. For
			// example, a peeked 0xA0 becomes 0x80, and 0x82 stays 0x82.
			Tag = tagNumber | 0x80;
			// The chosen element is given the tag actually found in the data, so it decodes under
			// that tag rather than its own default.
			element.SetTag(PeekTag(data, offset));
			offset = element.Decode(data, offset);
			// On failure the starting offset is returned, so the caller sees no bytes consumed.
			if (!element.Decoded)
			{
				return start;
			}
			// For an other-name with the first recognized type identifier, the text is the UTF-8
			// content of the inner value up to the first zero byte. For example, the bytes 'a',
			// 'b', 0, 'c' give "ab".
			if (tagNumber == 0 && ((OtherName)element).TypeId.Value.Equals("1.3.6.1.4.1.311.20.2.3"))
			{
				byte[] valueBytes = ((OtherName)element).Value.Inner.Content;
				int length = 0;
				for (length = 0; length < valueBytes.Length && valueBytes[length] != 0; length++)
				{
				}
				TextValue = StringUtil2.DecodeUtf8Range(valueBytes, 0, length);
			}
			else if (tagNumber == 7)
			{
				if (element.Content.Length != 4)
				{
					throw new CodedException(446, "Error decoding.");
				}
				TextValue = element.Content[0] + "." + element.Content[1] + "." + element.Content[2] + "." + element.Content[3];
			}
			else
			{
				// Every other case, including an other-name with a different type identifier,
				// takes the element's raw content as Latin-1 text.
				TextValue = StringUtil2.ToLatin1String(element.Content);
			}
			// Header size and length are copied from the inner element because it did the reading.
			// CompleteDecode then runs with these values.
			HeaderLength = element.HeaderLength;
			Length = element.Length;
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// Other-name form: a type identifier followed by a [0] value whose inner element type depends
	/// on the identifier.
	/// </summary>
	internal sealed class OtherName : AlgorithmParams
	{
		internal ObjectIdentifierElement TypeId = new ObjectIdentifierElement();

		/// <summary>
		/// Context tag 160 ([0]) wraps the value.
		/// </summary>
		internal TaggedValue Value = new TaggedValue(160);

		public OtherName()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			TypeId.Write(writer);
			Value.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = TypeId.Decode(data, offset);
			if (!TypeId.Decoded)
			{
				return offset;
			}
			// The first recognized identifier reads the inner value as a UTF-8 string; the second
			// reads it as an octet string.
			if (TypeId.Value.Equals("1.3.6.1.4.1.311.20.2.3"))
			{
				offset = Value.DecodeWith(data, offset, new Utf8StringElement());
				if (!Value.Decoded)
				{
					return offset;
				}
			}
			else if (TypeId.Value.Equals("1.3.6.1.4.1.311.25.1"))
			{
				offset = Value.DecodeWith(data, offset, new OctetStringElement());
				if (!Value.Decoded)
				{
					return offset;
				}
			}
			else
			{
				new CodedException(224, "Unrecognized Content-Type object identifier " + TypeId.Value);
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// SEQUENCE OF object identifiers.
	/// </summary>
	internal sealed class ExtendedKeyUsage : ConstructedElement
	{
		
		public ExtendedKeyUsage()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			for (int i = 0; i < Children.GetCount(); i++)
			{
				// Any child that is not an identifier aborts the write with code 222.
				if (!(Children.GetItem(i) is ObjectIdentifierElement))
				{
					throw new CodedException(222, "Type validation error in ExtKeyUsage.");
				}
				((ObjectIdentifierElement)Children.GetItem(i)).Write(writer);
			}
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override AlgorithmParams CreateChild()
		{
			return new ObjectIdentifierElement();
		}
	}
	/// <summary>
	/// Private-key SEQUENCE: version, algorithm identifier, key octets and an optional [0]
	/// attribute set.
	/// </summary>
	internal class PrivateKeyInfo : AlgorithmParams
	{
		/// <summary>
		/// Caches whether the attribute presence test has run.
		/// </summary>
		private bool attributesChecked;

		internal VersionNumber Version = new VersionNumber();

		internal AlgorithmIdentifier3 Algorithm = new AlgorithmIdentifier3();

		internal AlgorithmParameters PrivateKey = new AlgorithmParameters();

		internal AttributeSet Attributes = new AttributeSet();

		public PrivateKeyInfo()
		{
			Tag = 48;
			Attributes.SetPresent(false);
			Attributes.Tag = 160;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Version.Write(writer);
			Algorithm.Write(writer);
			PrivateKey.Write(writer);
			if (Attributes.IsPresent())
			{
				Attributes.SetTag(160);
				Attributes.Write(writer);
			}
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			// The end of this element's content is computed up front from Length so the method can
			// tell whether anything follows the key. For example, offset 10 with Length 300 gives
			// 310.
			int end = offset + Length;
			offset = Version.Decode(data, offset);
			if (!Version.Decoded)
			{
				return offset;
			}
			offset = Algorithm.Decode(data, offset);
			if (!Algorithm.Decoded)
			{
				return offset;
			}
			offset = PrivateKey.Decode(data, offset);
			if (!PrivateKey.Decoded)
			{
				return offset;
			}
			// If the content ends right after the key, there are no attributes and the next tag is
			// not peeked.
			if (offset == end)
			{
				offset = CompleteDecode(data, offset);
				return offset;
			}
			if (!attributesChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadAttributesTag(data, offset);
			}
			// The attributes are decoded only when the [0] tag was seen; CompleteDecode follows
			// either way.
			if (Attributes.IsPresent())
			{
				offset = Attributes.Decode(data, offset);
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}

		private void ReadAttributesTag(byte[] data, int offset)
		{
			// Only tag 160 turns the attributes on. Nothing here sets them back to false, so
			// otherwise the absent state from the constructor stays.
			if (PeekTag(data, offset) == 160)
			{
				Attributes.SetPresent(true);
			}
			attributesChecked = true;
		}
	}
	/// <summary>
	/// Octet-string subtype with no added behavior, holding the key bytes of PrivateKeyInfo.
	/// </summary>
	internal sealed class AlgorithmParameters : OctetStringElement
	{
		
		public AlgorithmParameters()
		{
		}
	}
	internal sealed class AlgorithmIdentifier3 : AlgorithmIdentifier
	{
		public AlgorithmIdentifier3()
		{
		}
	}
	/// <summary>
	/// SEQUENCE (tag 48) of Attribute2 entries. Write rejects any other child type with code 222.
	/// </summary>
	internal sealed class PrivateKeyAttributeSet : ConstructedElement
	{
		
		public PrivateKeyAttributeSet()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			for (int i = 0; i < Children.GetCount(); i++)
			{
				if (!(Children.GetItem(i) is Attribute2))
				{
					throw new CodedException(222, "Type validation error in PrivateKeyAttributes.");
				}
				((Attribute2)Children.GetItem(i)).Write(writer);
			}
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override AlgorithmParams CreateChild()
		{
			return new Attribute2();
		}
	}
	/// <summary>
	/// RSA private-key SEQUENCE: a version, eight integers from modulus through coefficient, then
	/// an optional list of further prime records.
	/// </summary>
	internal sealed class RsaPrivateKey2 : AlgorithmParams
	{
		private bool otherPrimeInfosChecked;

		internal VersionNumber Version = new VersionNumber();

		internal Asn1Primitive Modulus = new Asn1Primitive();

		internal Asn1Primitive PublicExponent = new Asn1Primitive();

		internal Asn1Primitive PrivateExponent = new Asn1Primitive();

		internal Asn1Primitive Prime1 = new Asn1Primitive();

		internal Asn1Primitive Prime2 = new Asn1Primitive();

		internal Asn1Primitive Exponent1 = new Asn1Primitive();

		internal Asn1Primitive Exponent2 = new Asn1Primitive();

		internal Asn1Primitive Coefficient = new Asn1Primitive();

		internal OtherPrimeInfoSet OtherPrimeInfos = new OtherPrimeInfoSet();

		public RsaPrivateKey2()
		{
			base.Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Version.Write(writer);
			Modulus.Write(writer);
			PublicExponent.Write(writer);
			PrivateExponent.Write(writer);
			Prime1.Write(writer);
			Prime2.Write(writer);
			Exponent1.Write(writer);
			Exponent2.Write(writer);
			Coefficient.Write(writer);
			if (OtherPrimeInfos.IsPresent())
			{
				// On write the optional list is retagged as SEQUENCE, whatever tag it was decoded with.
				OtherPrimeInfos.SetTag(48);
				OtherPrimeInfos.Write(writer);
			}
			writer.SetExplicitTag(base.Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Version.Decode(data, offset);
			if (!Version.Decoded)
			{
				return offset;
			}
			offset = Modulus.Decode(data, offset);
			if (!Modulus.Decoded)
			{
				return offset;
			}
			offset = PublicExponent.Decode(data, offset);
			if (!PublicExponent.Decoded)
			{
				return offset;
			}
			offset = PrivateExponent.Decode(data, offset);
			if (!PrivateExponent.Decoded)
			{
				return offset;
			}
			offset = Prime1.Decode(data, offset);
			if (!Prime1.Decoded)
			{
				return offset;
			}
			offset = Prime2.Decode(data, offset);
			if (!Prime2.Decoded)
			{
				return offset;
			}
			offset = Exponent1.Decode(data, offset);
			if (!Exponent1.Decoded)
			{
				return offset;
			}
			offset = Exponent2.Decode(data, offset);
			if (!Exponent2.Decoded)
			{
				return offset;
			}
			offset = Coefficient.Decode(data, offset);
			if (!Coefficient.Decoded)
			{
				return offset;
			}
			// Unlike the other structures, reaching the end of the data after the coefficient
			// completes the decode at once. The optional list is treated as absent without setting
			// the checked flag.
			if (!otherPrimeInfosChecked)
			{
				if (offset >= data.Length)
				{
					return CompleteDecode(data, offset);
				}
				ReadOtherPrimeInfosTag(data, offset);
			}
			if (OtherPrimeInfos.IsPresent())
			{
				offset = OtherPrimeInfos.Decode(data, offset);
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}

		private void ReadOtherPrimeInfosTag(byte[] data, int offset)
		{
			// Only a SEQUENCE tag (48) marks the optional list present; otherwise it keeps its
			// earlier state.
			if (PeekTag(data, offset) == 48)
			{
				OtherPrimeInfos.SetPresent(true);
			}
			otherPrimeInfosChecked = true;
		}
	}
	/// <summary>
	/// SEQUENCE of OtherPrimeInfo2 records. Write rejects any other child type with code 222.
	/// </summary>
	internal sealed class OtherPrimeInfoSet : ConstructedElement
	{
		
		public OtherPrimeInfoSet()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			for (int i = 0; i < Children.GetCount(); i++)
			{
				if (!(Children.GetItem(i) is OtherPrimeInfo2))
				{
					throw new CodedException(222, "Type validation error in OtherPrimeInfos.");
				}
				((OtherPrimeInfo2)Children.GetItem(i)).Write(writer);
			}
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override AlgorithmParams CreateChild()
		{
			return new OtherPrimeInfo2();
		}
	}
	/// <summary>
	/// Three-integer SEQUENCE of prime, exponent and coefficient, all required.
	/// </summary>
	internal sealed class OtherPrimeInfo2 : AlgorithmParams
	{
		internal Asn1Integer Prime = new Asn1Integer();

		internal Asn1Integer Exponent = new Asn1Integer();

		internal Asn1Integer Coefficient = new Asn1Integer();

		public OtherPrimeInfo2()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Prime.Write(writer);
			Exponent.Write(writer);
			Coefficient.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Prime.Decode(data, offset);
			if (!Prime.Decoded)
			{
				return offset;
			}
			offset = Exponent.Decode(data, offset);
			if (!Exponent.Decoded)
			{
				return offset;
			}
			offset = Coefficient.Decode(data, offset);
			if (!Coefficient.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	internal sealed class BigIntegerValue : Asn1Primitive
	{
		public BigIntegerValue()
		{
		}
	}
	/// <summary>
	/// Public-key SEQUENCE of modulus then exponent; the same layout as RsaPublicKeyPair.
	/// </summary>
	internal sealed class RsaPublicKey4 : AlgorithmParams
	{
		internal Asn1Primitive Modulus = new Asn1Primitive();

		internal Asn1Primitive PublicExponent = new Asn1Primitive();

		public RsaPublicKey4()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Modulus.Write(writer);
			PublicExponent.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Modulus.Decode(data, offset);
			if (!Modulus.Decoded)
			{
				return offset;
			}
			offset = PublicExponent.Decode(data, offset);
			if (!PublicExponent.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// SEQUENCE of three integers, read and written in the order prime, sub-prime, generator.
	/// </summary>
	internal sealed class DssParameters : AlgorithmParams
	{
		internal Asn1Primitive Prime = new Asn1Primitive();

		internal Asn1Primitive SubPrime = new Asn1Primitive();

		internal Asn1Primitive Generator = new Asn1Primitive();

		public DssParameters()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Prime.Write(writer);
			SubPrime.Write(writer);
			Generator.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Prime.Decode(data, offset);
			if (!Prime.Decoded)
			{
				return offset;
			}
			offset = SubPrime.Decode(data, offset);
			if (!SubPrime.Decoded)
			{
				return offset;
			}
			offset = Generator.Decode(data, offset);
			if (!Generator.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// Encoder that builds a private-key wrapper from the elliptic-curve key in Certificate. Write
	/// reads Certificate's members, so Certificate must be set first or a NullReferenceException
	/// results.
	/// </summary>
	internal sealed class CertificateEntry3 : AlgorithmParams
	{
		internal DsaPublicKey Certificate;

		public CertificateEntry3()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			// Algorithm part: a SEQUENCE holding the public-key type identifier and the identifier
			// of the key's curve.
			Asn1Writer algorithm = new Asn1Writer();
			algorithm.BeginSequence();
			algorithm.WriteObjectId(EcdsaCng2.OidEcPublicKey);
			algorithm.WriteObjectId(EcdsaCng2.GetCurveOid(Certificate.CurveId));
			// Inner key SEQUENCE: version 1, then the private value as an octet string (tag 4).
			Asn1Writer privateKey = new Asn1Writer();
			privateKey.BeginSequence();
			privateKey.WriteInteger(1);
			privateKey.WriteTaggedCopy(Certificate.PrivateValue, 4);
			// The public point is added only when both coordinates are non-null and non-empty.
			// Otherwise the inner structure ends after the private value.
			if (Certificate.PublicX != null && Certificate.PublicY != null && Certificate.PublicX.Length != 0 && Certificate.PublicY.Length != 0)
			{
				byte[] publicPoint = Certificate.GetPublicPoint(false);
				Asn1Writer publicKey = new Asn1Writer();
				// The point is emitted as a bit string (tag 3) inside a constructed [1] header
				// (161).
				publicKey.WriteIndefiniteHeader(161);
				publicKey.WriteBitStringPadded(publicPoint, 3);
				publicKey.EndSequence();
				privateKey.WriteElement(publicKey);
			}
			// Outer SEQUENCE: version 0, the algorithm part, then the inner key encoding copied
			// into an octet string. The object's own Tag is not used by this Write.
			Asn1Writer result = new Asn1Writer();
			result.BeginSequence();
			result.WriteInteger(0);
			result.WriteEncoded(algorithm.EncodeToResult());
			result.WriteTaggedCopy(privateKey.GetEncodedBytes(), 4);
			output.WriteEncoded(result.EncodeToResult());
		}
	}
	/// <summary>
	/// Same modulus-then-exponent SEQUENCE as RsaPublicKey4.
	/// </summary>
	internal sealed class RsaPublicKeyPair : AlgorithmParams
	{
		internal Asn1Primitive Modulus = new Asn1Primitive();

		internal Asn1Primitive PublicExponent = new Asn1Primitive();

		public RsaPublicKeyPair()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Modulus.Write(writer);
			PublicExponent.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Modulus.Decode(data, offset);
			if (!Modulus.Decoded)
			{
				return offset;
			}
			offset = PublicExponent.Decode(data, offset);
			if (!PublicExponent.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// Encoder of a key record built from KeyName, KeyBytes and optional ExtraBytes.
	/// </summary>
	internal sealed class KeyIdentifierEntry : AlgorithmParams
	{
		internal string KeyName;

		internal byte[] KeyBytes;

		internal byte[] ExtraBytes;

		public KeyIdentifierEntry()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			// The version written is 1 when ExtraBytes holds at least one byte, and 0 when it is
			// null or empty.
			bool hasExtra = ExtraBytes != null && ExtraBytes.Length != 0;
			int version = (hasExtra ? 1 : 0);
			Asn1Writer writer = new Asn1Writer();
			writer.BeginIndefiniteSequence();
			writer.WriteInteger(version);
			writer.BeginIndefiniteSequence();
			// KeyName is written as an object identifier inside its own nested indefinite-length
			// group.
			writer.WriteObjectId(KeyName);
			writer.EndSet();
			// KeyBytes go into an octet-string element (tag 4) inside an indefinite-length
			// octet-string header.
			writer.WriteIndefiniteHeader(4);
			writer.WriteTaggedCopy(KeyBytes, 4);
			writer.EndOctetString();
			// When ExtraBytes is present, it follows as a bit string written with 129 (0x81,
			// context [1]) as its tag.
			if (hasExtra)
			{
				writer.WriteBitStringPadded(ExtraBytes, 129);
			}
			writer.EndSet();
			output.WriteEncoded(writer.EncodeToResult());
		}
	}
	/// <summary>
	/// Signed structure: a TbsCertificate3 body, an algorithm identifier and a bit string, all
	/// required.
	/// </summary>
	internal sealed class ContentEntry : AlgorithmParams
	{
		internal TbsCertificate3 Identity = new TbsCertificate3();

		internal AlgorithmIdentifier Algorithm = new AlgorithmIdentifier();

		internal BitStringElement Payload = new BitStringElement();

		public ContentEntry()
		{
			Tag = 48;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Identity.Write(writer);
			Algorithm.Write(writer);
			Payload.Write(writer);
			writer.SetExplicitTag(Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Identity.Decode(data, offset);
			if (!Identity.Decoded)
			{
				return offset;
			}
			offset = Algorithm.Decode(data, offset);
			if (!Algorithm.Decoded)
			{
				return offset;
			}
			offset = Payload.Decode(data, offset);
			if (!Payload.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// Body SEQUENCE: version, name, a PublicKeyInfo held in Validity, and a [0] attribute set held
	/// in Extensions.
	/// </summary>
	internal sealed class TbsCertificate3 : AlgorithmParams
	{
		internal VersionNumber Version = new VersionNumber();

		internal NameWithRawBytes Name = new NameWithRawBytes();

		internal PublicKeyInfo Validity = new PublicKeyInfo();

		internal AttributeSet Extensions = new AttributeSet();

		public TbsCertificate3()
		{
			base.Tag = 48;
			Extensions.Tag = 160;
		}

		public override void Write(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Version.Write(writer);
			Name.Write(writer);
			Validity.Write(writer);
			// Extensions is written without a presence test, and DecodeContents also treats it as
			// required.
			Extensions.Write(writer);
			writer.SetExplicitTag(base.Tag);
			output.WriteEncoded(writer.EncodeToResult());
		}

		protected internal override int DecodeContents(byte[] data, int offset)
		{
			offset = Version.Decode(data, offset);
			if (!Version.Decoded)
			{
				return offset;
			}
			offset = Name.Decode(data, offset);
			if (!Name.Decoded)
			{
				return offset;
			}
			offset = Validity.Decode(data, offset);
			if (!Validity.Decoded)
			{
				return offset;
			}
			offset = Extensions.Decode(data, offset);
			if (!Extensions.Decoded)
			{
				return offset;
			}
			offset = CompleteDecode(data, offset);
			return offset;
		}
	}
	/// <summary>
	/// Numeric codes passed to CodedException. 222 is the type-validation code thrown by the
	/// collection Write methods.
	/// </summary>
	internal sealed class ErrorCodes2
	{
		public const int ErrorSignerVersion = 143;

		public const int ErrorSignerDigest = 144;

		public const int ErrorSignerAttribute = 221;

		public const int ErrorTypeValidation = 222;

		public const int ErrorOidUnknown = 270;

		public const int ErrorOidInvalid = 271;

		public const int ErrorDataLength = 272;

		public const int ErrorDataFormat = 273;

		public const int ErrorDataTag = 274;

		public const int ErrorDataValue = 275;

		public const int ErrorDataRange = 276;

		public const int ErrorPadding = 279;

		public const int ErrorKeyLength = 280;

		public const int ErrorKeyLengthLimit = 280;

		public const int ErrorKeyType = 281;

		public const int ErrorKeyFormat = 282;

		public const int ErrorKeyUsage = 283;

		public const int ErrorKeyUsageFlag = 283;

		public const int ErrorCertificate = 284;

		public const int ErrorCertificateChain = 285;

		public const int ErrorCertificateDate = 286;

		public const int ErrorCertificateName = 287;

		public const int ErrorEncoding = 288;

		public const int ErrorDecoding = 289;

		public const int ErrorSequence = 290;

		public const int ErrorInternal = 291;

		public ErrorCodes2()
		{
		}
	}
	/// <summary>
	/// IAsyncResult that is completed once through Complete, with a manual-reset event for waiters
	/// and an optional callback.
	/// </summary>
	internal class AsyncResultBase2 : IAsyncResult
	{
		private bool completed;

		private ManualResetEvent waitHandle;

		private object asyncState;

		private bool completedSynchronously;

		private AsyncCallback callback;

		public bool IsCompleted => completed;

		public WaitHandle AsyncWaitHandle => waitHandle;

		public object AsyncState => asyncState;

		public bool CompletedSynchronously => completedSynchronously;

		public AsyncResultBase2(object state, AsyncCallback onCompleted)
		{
			asyncState = state;
			callback = onCompleted;
			waitHandle = new ManualResetEvent(initialState: false);
			completedSynchronously = false;
			completed = false;
		}

		/// <summary>
		/// Completion marks the result complete, records whether it was synchronous, releases
		/// waiters, then runs the callback on the calling thread. A second call throws
		/// InvalidOperationException.
		/// </summary>
		public void Complete(bool synchronously)
		{
			if (IsCompleted)
			{
				throw new InvalidOperationException("Result was already completed.");
			}
			completed = true;
			completedSynchronously = synchronously;
			// For a synchronous completion the event stays unset. Wait still returns because it
			// checks IsCompleted before blocking.
			if (!completedSynchronously)
			{
				waitHandle.Set();
			}
			if (callback != null)
			{
				// The callback runs after the state is set, so it can already read IsCompleted and
				// any result.
				callback(this);
			}
		}

		public virtual void Wait()
		{
			if (!IsCompleted)
			{
				waitHandle.WaitOne();
			}
		}
	}
	/// <summary>
	/// Adds a result or an exception to the base result. Both setters go through Complete, so only
	/// one of SetResult and SetError may be called, and only once.
	/// </summary>
	internal sealed class AsyncResult : AsyncResultBase2
	{
		private object result;

		private Exception error;

		public object Result => result;

		public Exception Error => error;

		public AsyncResult(object state, AsyncCallback onCompleted)
			: base(state, onCompleted)
		{
		}

		public void SetResult(object value)
		{
			result = value;
			Complete(false);
		}

		public void SetError(Exception exception)
		{
			// Result is cleared so an error completion never reports a value.
			result = null;
			error = exception;
			Complete(false);
		}
	}
	/// <summary>
	/// Object-keyed dictionary whose indexer returns null for a missing key, and which can copy
	/// itself.
	/// </summary>
	internal sealed class CloneableDictionary : Dictionary<object, object>, ICloneable
	{
		/// <summary>
		/// This hides the base indexer with new, so the null-on-missing behavior applies only when
		/// the object is used through a CloneableDictionary reference. Through a Dictionary
		/// reference the base indexer runs.
		/// </summary>
		public new object this[object key]
		{
			get
			{
				// Any exception from the lookup, such as a missing key or a null key, yields null.
				// That is indistinguishable from a stored null value.
				try
				{
					return base[key];
				}
				catch (Exception)
				{
					return null;
				}
			}
			set
			{
				// Setting adds or overwrites an entry; a null key still throws
				// ArgumentNullException.
				base[key] = value;
			}
		}

		/// <summary>
		/// Copies every entry into a new dictionary. Keys and values are shared references, not
		/// duplicated.
		/// </summary>
		public object Clone()
		{
			CloneableDictionary copy = new CloneableDictionary();
			using (Enumerator enumerator = GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<object, object> current = enumerator.Current;
					copy.Add(current.Key, current.Value);
				}
			}
			return copy;
		}

		public bool HasKey(object key)
		{
			return ContainsKey(key);
		}

		public CloneableDictionary()
		{
		}
	}
	/// <summary>
	/// IAsyncResult for work that is already finished, with no wait handle. The state and two flags
	/// come from the constructor chain.
	/// </summary>
	internal class CompletedAsyncResult2 : IAsyncResult
	{
		internal object state;

		internal bool completed;

		internal bool completedSync;

		public object AsyncState => state;

		public bool CompletedSynchronously => completed;

		public bool IsCompleted => completedSync;

		/// <summary>
		/// AsyncWaitHandle is always null, so callers must rely on the flags and never wait on the
		/// handle.
		/// </summary>
		public WaitHandle AsyncWaitHandle => null;

		internal CompletedAsyncResult2(object state)
		{
			this.state = state;
		}

		/// <summary>
		/// The constructors chain, each adding one flag to the setup of the one before.
		/// </summary>
		internal CompletedAsyncResult2(object state, bool completed)
			: this(state)
		{
			this.completed = completed;
		}

		internal CompletedAsyncResult2(object state, bool completed, bool completedSync)
			: this(state, completed)
		{
			this.completedSync = completedSync;
		}
	}
}
