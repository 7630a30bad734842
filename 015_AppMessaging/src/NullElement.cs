/*
 * ASN.1 NULL (tag 5), which is encoded as its tag alone.
 */
using System.Resources;

namespace App.Messaging
{
	sealed internal class NullElement : Asn1Element
	{
		
		public NullElement() : base() {
			ExpectedTag = 5;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteTag(ExpectedTag);
		}

		/// <summary>
		/// Decode completes definite zero-length elements before calling this, so reaching it with
		/// any content length throws.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset) {
			if(ContentLength != 0) {
				throw new MailException(446, "Error decoding: malformed NULL.");
			}
			return offset;
		}
		
	} /*NullElement*/
}
