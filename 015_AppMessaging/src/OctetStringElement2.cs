/*
 * ASN.1 OCTET STRING (tag 4) holding raw bytes in Content. IA5StringElement reuses it with another
 * tag.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal class OctetStringElement2 : Asn1Element
	{
		
		public OctetStringElement2() : base()
		{
			ExpectedTag = 4;
		}

		public OctetStringElement2(byte[] content) : base() {
			ExpectedTag = 4;
			Content = content;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteBytes(Content, ExpectedTag);
		}
	} /*OctetStringElement2*/
}
