/*
 * Decodes and encodes an object identifier element as a dotted string in Oid. After decoding, the
 * content bytes are split into base-128 subidentifiers, with the high bit marking continuation,
 * and the first subidentifier is expanded into two arcs.
 */
using System;
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal class KeyPurposeEntry : Asn1Element
	{
		
		internal String Oid;
		
		public KeyPurposeEntry() : base()
		{
			ExpectedTag = 6;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteObjectIdentifierTagged(Oid, ExpectedTag);
		}
		
		protected internal override void PostDecode() {
			Oid = FormatOid(DecodeArcs());
		}
		
		private int[] DecodeArcs()
		{
			int arc;
			
			int count=1;
			int[] arcs = new int[255];
			if(ContentLength == 0) {
				throw new MailException(446, "Error decoding.");
			}
			
			int position = 0;
			int remaining = ContentLength;
			while(remaining>0) {
				arc = 0;
				
				int current;
				do {
					if(remaining<=0 || position>=Content.Length) {throw new MailException(446, "Error decoding: truncated subidentifier.");}
					current=Content[position++]&0xff;
					// Refuses to shift when any of the top seven bits is set, since another
					// seven-bit shift would overflow.
					if((arc & 0xfe000000L)!=0) {throw new MailException(446, "Error decoding: subidentifier too loong.");}
					arc=(arc<<7)+(current&~0x80);
					remaining--;
				}while((current&0x80)!=0);
				if(count==255) {throw new MailException(446, "Error decoding: MaxObjID value ("+255+") has been reached.");}
				arcs[count++] = arc;
			}
			int[] result = new int[count];
			ArrayUtil.Copy(arcs, 0, result, 0, count);
			// The first subidentifier holds two arcs: content 2A 86 48 gives 42 and 840, so 42
			// becomes 1 and 2 and Oid reads 1.2.840; values of 80 or more put 2 first.
			arc=result[1]; result[0]=arc<80 ? arc/40 : 2; result[1]=arc<80 ? arc%40 : arc-80;
			return result;
		}
		
		private static String FormatOid(int[] arcs)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			for(int length = arcs.Length, index = 0; index < length; index++) {
				// Masking prints each arc as unsigned.
				builder.Append(0xffffffffL & arcs[index]);
				if(index < length - 1) {
					builder.Append('.');
				}
			}
			return builder.ToString();
		}
	} /*KeyPurposeEntry*/
}
