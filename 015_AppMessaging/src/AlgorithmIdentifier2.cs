/*
 * Encodes and decodes a DER SEQUENCE (tag 48, 0x30) holding an octet-string element followed by an
 * integer, always in that fixed order.
 */
namespace App.Messaging {
    internal sealed class AlgorithmIdentifier2 : AlgorithmParams {
        internal OctetStringElement Oid = new OctetStringElement();
        internal Asn1Integer Parameters = new Asn1Integer();
        public AlgorithmIdentifier2(){
            Tag = 48;
        }
        /// <summary>
        /// Both children go into a scratch writer first so WrapWithTag can prefix the finished
        /// content with tag and length; only then is the block copied raw into the caller's writer.
        /// </summary>
        public override void Write(Asn1Writer writer) {
            Asn1Writer inner = new Asn1Writer();
            this.Oid.Write(inner);
            this.Parameters.Write(inner);
            inner.WrapWithTag(Tag);
            writer.WriteRaw(inner.ToByteArray());
        }
        protected internal override int DecodeContents(byte[] data, int offset) {
            // Each decode returns the new offset; if a child did not decode, that offset is
            // returned at once and FinishDecode is skipped.
            offset = this.Oid.Decode(data,offset);
            if (this.Oid.IsDecoded == false) {
                return offset;
            }
            offset = this.Parameters.Decode(data,offset);
            if (this.Parameters.IsDecoded == false) {
                return offset;
            }
            offset = this.FinishDecode(data,offset);
            return offset;
        }
    }
}
