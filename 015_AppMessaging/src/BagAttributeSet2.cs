/*
 * Encodes a DER SET (tag 49) of BagAttribute2 items and throws MailException 222 when it meets any
 * other item type. CreateItem supplies new BagAttribute2 items.
 */
using System;

namespace App.Messaging
{
	internal sealed class BagAttributeSet2 : AsnSequenceBase
	{
		public BagAttributeSet2()
		{
			this.iok = 49;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			for (int index = 0; index < this.h.v(); index++)
			{
				if (!(this.h.v(index) is BagAttribute2))
				{
					throw new MailException(222, "Type validation error in PKCS12AttrSet.");
				}
				((BagAttribute2)this.h.v(index)).Encode(content);
			}
			content.SetEncodingTag(this.iok);
			buffer.WriteBlock(content.EncodeContent());
		}
		protected internal override AsnElement CreateItem()
		{
			return new BagAttribute2();
		}
	}
}
