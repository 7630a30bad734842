/*
 * Encodes and decodes a SEQUENCE of a version, an RdnSequenceWrapper identity, public key info and
 * an attribute set tagged context-specific [0]. Unlike the optional attribute sets in the other
 * classes here, Attributes has no presence check: it is always encoded and always decoded.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for CertificationRequestInfo.</summary>
    sealed class PrivateKeyHeader : AsnElement
    {
        internal VersionInteger Version = new VersionInteger();
        internal RdnSequenceWrapper Identity = new RdnSequenceWrapper();
        internal SubjectPublicKeyInfo PublicKey = new SubjectPublicKeyInfo();
        internal AttributeEntrySet Attributes = new AttributeEntrySet();

        public PrivateKeyHeader()
        {
            iok = 48; // SEQUENCE
            // Attributes receives tag 160 once, here in the constructor. Encode does not set the
            // tag again.
            Attributes.iok = 160;
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Version.Encode(f);
            Identity.Encode(f);
            PublicKey.Encode(f);
            Attributes.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            i = Version.hq(e, i);
            if (!Version.ion)
                return i;
            i = Identity.hq(e, i);
            if (!Identity.ion)
                return i;
            i = PublicKey.hq(e, i);
            if (!PublicKey.ion)
                return i;
            // The attribute set's ion is checked like those of the other fields, so a false value
            // returns early and A is not reached.
            i = Attributes.hq(e, i);
            if (!Attributes.ion)
                return i;
            i = A(e, i);
            return i;
        }
    }
}
