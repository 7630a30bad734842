/*
 * Handles a SEQUENCE of a certificate type OID followed by its value in an explicit context tag
 * 160 ([0], 0xA0).
 */
using System;
namespace App.Messaging {
    internal sealed class CertificateBag : AlgorithmParams {
        internal CertBagTypeOid TypeOid = new CertBagTypeOid();
        internal TaggedValue Value = new TaggedValue(160);
        public CertificateBag() {
            base.Tag = 48;
        }
        /// <summary>
        /// The OID is written before the tagged value, in the same order DecodeContents reads them.
        /// </summary>
        public override void Write(Asn1Writer writer) {
            Asn1Writer inner = new Asn1Writer();
            this.TypeOid.Write(inner);
            this.Value.Encode(inner);
            inner.WrapWithTag(base.Tag);
            writer.WriteRaw(inner.ToByteArray());
        }

        protected internal override int DecodeContents(byte[] data, int offset){
            offset = this.TypeOid.Decode(data,offset);
            if (this.TypeOid.IsDecoded == false) {
                return offset;
            }
            // Only the X.509 certificate type (Oids.X509CertBagOid) has its value decoded, into a
            // CertificateValue octet string; the match is exact and case-sensitive.
            if (this.TypeOid.Value.Equals(Oids.X509CertBagOid)) {
                offset = this.Value.DecodeWith(data,offset,new CertificateValue());
                if (this.Value.IsDecoded == false) {
                    return offset;
                }
            }
            else {
                new CodedException(224, "Unrecognized Content-Type object identifier " + this.TypeOid.Value);
            }
            offset = this.FinishDecode(data,offset);
            return offset;
        }
    }
}
