/*
 * Encodes and decodes a SEQUENCE of a CertBagIdentifier and an explicit [0] (tag 160) value.
 * Decode reads the value as a CertificateValue2 only when the identifier equals the one listed
 * identifier. For any other identifier, no value is read before base.A.
 */
using System;

namespace App.Messaging
{
	internal sealed class CertBagContent : AsnElement
	{
		internal CertBagIdentifier BagId = new CertBagIdentifier();
		internal ExplicitTaggedValue BagValue = new ExplicitTaggedValue(160);
		public CertBagContent()
		{
			this.iok = 48;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			this.BagId.Encode(content);
			this.BagValue.Encode(content);
			content.SetEncodingTag(this.iok);
			buffer.WriteBlock(content.EncodeContent());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = this.BagId.hq(data, offset);
			if (!this.BagId.ion)
			{
				return offset;
			}
			if (this.BagId.h.Equals("1.2.840.113549.1.9.22.1"))
			{
				offset = this.BagValue.DecodeExplicitValue(data, offset, new CertificateValue2());
				if (!this.BagValue.ion)
				{
					return offset;
				}
			}
			else
			{
				new MailException(224, "Unrecognized Content-Type object identifier " + this.BagId.h);
			}
			return base.A(data, offset);
		}
	}
}
