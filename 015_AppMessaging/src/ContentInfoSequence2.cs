/*
 * Encodes a DER SEQUENCE (tag 48) of TaggedContentInfo items and throws MailException 222 on any
 * other item type. CreateItem supplies new TaggedContentInfo items.
 */
using System;

namespace App.Messaging
{
	internal sealed class ContentInfoSequence2 : AsnSequenceBase
	{
		public ContentInfoSequence2()
		{
			this.iok = 48;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			for (int index = 0; index < this.h.v(); index++)
			{
				if (!(this.h.v(index) is TaggedContentInfo))
				{
					throw new MailException(222, "Type validation error in ContentInfos.");
				}
				((TaggedContentInfo)this.h.v(index)).Encode(content);
			}
			content.SetEncodingTag(this.iok);
			buffer.WriteBlock(content.EncodeContent());
		}
		protected internal override AsnElement CreateItem()
		{
			return new TaggedContentInfo();
		}
	}
}
