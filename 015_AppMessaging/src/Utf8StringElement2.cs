/*
 * ASN.1 UTF8String (tag 12) holding the encoded bytes as they stand in Content.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal sealed class Utf8StringElement2 : Asn1Element
	{
		
		public Utf8StringElement2() : base()
		{
			ExpectedTag = 12;
		}

		public Utf8StringElement2(byte[] content) : base() {
			ExpectedTag = 12;
			Content = content;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteBytes(Content, ExpectedTag);
		}
	} /*Utf8StringElement2*/
}
