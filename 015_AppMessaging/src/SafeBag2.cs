/*
 * Encodes and decodes a SEQUENCE of a bag-type identifier, an explicit [0] (tag 160) value and an
 * optional SET of attributes. Decode picks the value's type from the identifier: one listed
 * identifier selects ShroudedKeyBag and the other selects CertBagContent. Any other identifier
 * leaves the value unread.
 */
using System;

namespace App.Messaging
{
	internal sealed class SafeBag2 : AsnElement
	{
		private bool attributesChecked;
		internal BagIdentifier BagType = new BagIdentifier();
		internal ExplicitTaggedValue BagValue = new ExplicitTaggedValue(160);
		internal BagAttributeSet2 BagAttributes = new BagAttributeSet2();
		public SafeBag2()
		{
			this.iok = 48;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			this.BagType.Encode(content);
			this.BagValue.Encode(content);
			// Attributes are written only when k() holds, and they are written under tag 49 (SET).
			if (this.BagAttributes.k())
			{
				this.BagAttributes.u(49);
				this.BagAttributes.Encode(content);
			}
			content.SetEncodingTag(this.iok);
			buffer.WriteBlock(content.EncodeContent());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = this.BagType.hq(data, offset);
			if (!this.BagType.ion)
			{
				return offset;
			}
			if (this.BagType.h.Equals("1.2.840.113549.1.12.10.1.2"))
			{
				offset = this.BagValue.DecodeExplicitValue(data, offset, new ShroudedKeyBag());
				if (!this.BagType.ion)
				{
					return offset;
				}
			}
			else
			{
				if (this.BagType.h.Equals("1.2.840.113549.1.12.10.1.3"))
				{
					offset = this.BagValue.DecodeExplicitValue(data, offset, new CertBagContent());
					if (!this.BagType.ion)
					{
						return offset;
					}
				}
				else
				{
					new MailException(224, "Unrecognized Content-Type object identifier " + this.BagType.h);
				}
			}
			// Attributes are looked for only while data remains. The check runs once per instance:
			// a value of 49 (the SET tag) from base.y marks them present, and any other value
			// marks them absent.
			if (offset < data.Length)
			{
				if (!this.attributesChecked)
				{
					this.CheckAttributes(data, offset);
				}
				if (this.BagAttributes.k())
				{
					offset = this.BagAttributes.hq(data, offset);
				}
			}
			return base.A(data, offset);
		}
		private void CheckAttributes(byte[] data, int offset)
		{
			if (base.y(data, offset) == 49)
			{
				this.BagAttributes.y(true);
			}
			else
			{
				this.BagAttributes.y(false);
			}
			this.attributesChecked = true;
		}
	}
}
