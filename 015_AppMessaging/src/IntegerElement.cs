/*
 * ASN.1 INTEGER (tag 2) limited to 4 content bytes and held as an int.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal class IntegerElement : Asn1Element
	{
		private const int MaxLength = 4;
		
		internal int IntegerValue;
		
		public IntegerElement() : base()
		{
			ExpectedTag = 2;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteMinimalInt(IntegerValue, ExpectedTag);
		}

		protected internal override void PostDecode() {
			if(ContentLength>4) {
				throw new MailException(446, "Error decoding.");
			}
			// This sign-extends from the first byte. Content FF 7F starts at -1, becomes -1 and
			// then -129.
			IntegerValue = ((Content[0]&0x80)!=0) ? -1 : 0;
			for(int index=0; index<ContentLength; index++) {
				IntegerValue = (IntegerValue<<8) + (Content[index]&0xff);
			}
		}
	} /*IntegerElement*/
}
