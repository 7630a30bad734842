/*
 * ASN.1 INTEGER (tag 2) kept as raw content bytes. ToBigInteger passes 1 and the content to
 * BigNumber.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal class BigIntegerElement : Asn1Element
	{
		
		public BigNumber ToBigInteger() {
			return new BigNumber(1, this.Content);
		}
		
		public BigIntegerElement() : base()
		{
			ExpectedTag = 2;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteBytes(Content, ExpectedTag);
		}
	} /*BigIntegerElement*/
	
}
