/*
 * Encodes a SEQUENCE (tag 48) of SafeBag2 items and throws MailException 222 on any other item
 * type. CreateItem supplies new SafeBag2 items.
 */
using System;

namespace App.Messaging
{
	internal sealed class SafeContentsSequence2 : AsnSequenceBase
	{
		public SafeContentsSequence2()
		{
			this.iok = 48;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			for (int index = 0; index < this.h.v(); index++)
			{
				if (!(this.h.v(index) is SafeBag2))
				{
					throw new MailException(222, "Type validation error in SafeContents.");
				}
				((SafeBag2)this.h.v(index)).Encode(content);
			}
			content.SetEncodingTag(this.iok);
			buffer.WriteBlock(content.EncodeContent());
		}
		protected internal override AsnElement CreateItem()
		{
			return new SafeBag2();
		}
	}
}
