/*
 * Reads and writes one bag: a type OID, a value under explicit tag 160 whose decoder is chosen
 * from that OID, and an optional SET of attributes.
 */
using System;
namespace App.Messaging {
    internal sealed class SafeBag : AlgorithmParams {
        internal BagTypeOid BagType = new BagTypeOid();
        internal TaggedValue BagValue = new TaggedValue(160);
        internal BagAttributeSet BagAttributes = new BagAttributeSet();
        private bool attributesChecked;
        public SafeBag() {
            this.Tag = 48;
        }
        public override void Write(Asn1Writer writer) {
            Asn1Writer inner = new Asn1Writer();
            this.BagType.Write(inner);
            this.BagValue.Encode(inner);
            if (this.BagAttributes.IsPresent()) {
                // The attribute set is forced to tag 49 (SET) before writing, whatever tag it
                // carried before.
                this.BagAttributes.SetTag(49);
                this.BagAttributes.Write(inner);
            }
            inner.WrapWithTag(this.Tag);
            writer.WriteRaw(inner.ToByteArray());
        }
        protected internal override int DecodeContents(byte[] data, int offset) {
            offset = this.BagType.Decode(data,offset);
            if (this.BagType.IsDecoded == false) {
                return offset;
            }
            // A shrouded key bag value is decoded as ShroudedKeyBagValue and a certificate bag as
            // CertificateBag; the OID must match exactly.
            if (this.BagType.Value.Equals(Oids.ShroudedKeyBagOid)) {
                offset = this.BagValue.DecodeWith(data,offset,new ShroudedKeyBagValue());
                if (this.BagType.IsDecoded == false) {
                    return offset;
                }
            }
            else if (this.BagType.Value.Equals(Oids.CertBagOid)) {
                offset = this.BagValue.DecodeWith(data,offset,new CertificateBag());
                if (this.BagType.IsDecoded == false) {
                    return offset;
                }
            }
            else {
                new CodedException(224, "Unrecognized Content-Type object identifier " + this.BagType.Value);
            }
            // Attributes are optional and come last, so they are looked for only when bytes remain
            // after the value.
            if (offset < data.Length) {
                if (this.attributesChecked == false) {
                    this.CheckAttributes(data,offset);
                }
                if (this.BagAttributes.IsPresent()) {
                    offset = this.BagAttributes.Decode(data,offset);
                }
            }
            offset = this.FinishDecode(data,offset);
            return offset;
        }
        /// <summary>
        /// Peeks without advancing: tag 49 marks the set present and anything else marks it absent,
        /// and the flag stops the peek from running again on this instance.
        /// </summary>
        private void CheckAttributes(byte[] data, int offset){
            if (this.PeekTag(data, offset) == 49) {
                this.BagAttributes.SetPresent(true);
            }
            else {
                this.BagAttributes.SetPresent(false);
            }
            this.attributesChecked = true;
        }
    }
}
