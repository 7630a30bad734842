/*
 * Reads and writes a SEQUENCE of a content wrapper, an octet-string payload and an optional
 * trailing integer. When decoding, it decides whether the integer is there by peeking for tag 2
 * (INTEGER).
 */
using System.IO;namespace App.Messaging {
    internal sealed class EncryptedDataInfo : AlgorithmParams {
        internal ContentWrapper Header = new ContentWrapper();
        internal OctetStringElement Payload = new OctetStringElement();
        internal Asn1Integer Attributes = new Asn1Integer();
        /// <summary>
        /// Records that the presence test ran, so it happens at most once per instance.
        /// </summary>
        private bool attributesChecked;
        public EncryptedDataInfo() {
            base.Tag = 48;
        }
        public override void Write(Asn1Writer writer) {
            Asn1Writer inner = new Asn1Writer();
            this.Header.Write(inner);
            this.Payload.Write(inner);
            if (this.Attributes.IsPresent()) {
                this.Attributes.Write(inner);
            }
            inner.WrapWithTag(this.Tag);
            writer.WriteRaw(inner.ToByteArray());
        }
        protected internal override int DecodeContents(byte[] data, int offset) {
            offset = this.Header.Decode(data,offset);
            if (this.Header.IsDecoded == false) {
                return offset;
            }
            offset = this.Payload.Decode(data,offset);
            if (this.Payload.IsDecoded == false) {
                return offset;
            }
            if (this.attributesChecked == false) {
                // If the payload ended the data, the optional integer cannot follow, and the
                // method returns before FinishDecode.
                if (offset >= data.Length) {
                    return offset;
                }
                this.CheckAttributes(data,offset);
            }
            if (this.Attributes.IsPresent()) {
                offset = this.Attributes.Decode(data,offset);
            }
            offset = this.FinishDecode(data,offset);
            return offset;
        }
        private void CheckAttributes(byte[] data, int offset){
            // Unlike the peek in AuthenticatedSafe, this one also clears the present flag when the
            // next tag differs, overriding an earlier caller setting.
            this.Attributes.SetPresent(this.PeekTag(data,offset) == 2);
            this.attributesChecked = true;
        }
    }
}
