/*
 * Reads and writes a SEQUENCE of a version number, an encapsulated content and an optional
 * EncryptedDataInfo. When decoding, it decides whether the optional part is there by peeking at
 * the next tag.
 */
using System;
namespace App.Messaging {
    internal sealed class AuthenticatedSafe : AlgorithmParams {
        internal VersionNumber Version = new VersionNumber();
        internal EncapsulatedContent Content = new EncapsulatedContent();
        internal EncryptedDataInfo Attributes = new EncryptedDataInfo();
        /// <summary>
        /// Set once the optional trailing element has been looked for, so the peek is not repeated
        /// on a later decode call.
        /// </summary>
        private bool attributesChecked;
        public AuthenticatedSafe(){
            base.Tag = 48;
        }
        public override void Write(Asn1Writer writer) {
            Asn1Writer inner = new Asn1Writer();
            this.Version.Write(inner);
            this.Content.Encode(inner);
            // The optional element is emitted only when it is flagged present, either by the
            // caller or by an earlier decode.
            if (this.Attributes.IsPresent()) {
                this.Attributes.Write(inner);
            }
            inner.WrapWithTag(this.Tag);
            writer.WriteRaw(inner.ToByteArray());
        }
        protected internal override int DecodeContents(byte[] data, int offset) {
            offset = this.Version.Decode(data,offset);
            if (this.Version.IsDecoded == false) {
                return offset;
            }
            offset = this.Content.Decode(data,offset);
            if (this.Content.IsDecoded == false) {
                return offset;
            }
            if (this.attributesChecked == false) {
                // With no bytes left after the content there is nothing to peek at; the method
                // returns without FinishDecode and leaves attributesChecked false.
                if (offset >= data.Length) {
                    return offset;
                }
                this.CheckAttributes(data,offset);
            }
            if (this.Attributes.IsPresent()){
                offset = this.Attributes.Decode(data,offset);
            }
            offset = this.FinishDecode(data,offset);
            return offset;
        }
        private void CheckAttributes(byte[] data, int offset){
            // A following tag of 48 (SEQUENCE) marks the optional part present; any other tag
            // leaves its present flag as it was.
            if (this.PeekTag(data,offset) == 48) {
                this.Attributes.SetPresent(true);
            }
            this.attributesChecked = true;
        }
    }
}
