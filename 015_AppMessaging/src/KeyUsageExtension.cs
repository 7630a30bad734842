/*
 * ASN.1 BIT STRING (tag 3) whose Content is written through WriteBitString. It is either given
 * directly or decoded.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal class KeyUsageExtension : Asn1Element
	{
		
		public KeyUsageExtension() : base()
		{
			ExpectedTag = 3;
		}

		public KeyUsageExtension(byte[] content) : base() {
			ExpectedTag = 3;
			Content = content;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteBitString(Content, ExpectedTag);
		}
	} /*KeyUsageExtension*/
}
