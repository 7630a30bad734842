/*
 * Encodes and decodes a SignerInfo SEQUENCE: version, issuer and serial, digest algorithm,
 * optional signed attributes [0], signature algorithm, signature and optional unsigned attributes
 * [1]. Optional parts are written only when their k() is true, and they are retagged just before
 * encoding. Decode decides each optional part's presence from the next byte, checking each part at
 * most once per instance.
 */
using System;
using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>Wrapper class for SignerInfo.</summary>
    sealed class SignerInfo3 : AsnElement
    {
        internal VersionInteger Version = new VersionInteger();
        internal DigestAlgorithmIdentifier2 IssuerAndSerial = new DigestAlgorithmIdentifier2();
        internal DigestAlgorithmIdentifier3 DigestAlgorithm = new DigestAlgorithmIdentifier3();
        internal AttributeEntrySet SignedAttributes = new AttributeEntrySet();
        /// <summary>
        /// This field is declared as SignatureAlgorithmIdentifier but holds a
        /// DigestAlgorithmIdentifier3, so both algorithm fields have DigestAlgorithmIdentifier3 as
        /// their runtime type.
        /// </summary>
        internal SignatureAlgorithmIdentifier SignatureAlgorithm = new DigestAlgorithmIdentifier3();
        internal NullMarker Signature = new NullMarker();
        internal ExplicitTaggedField UnsignedAttributes = new ExplicitTaggedField();
        private bool signedAttributesChecked;
        private bool unsignedAttributesChecked;

        public SignerInfo3()
        {
            iok = 48; // SEQUENCE
            SignedAttributes.y(false);
            UnsignedAttributes.y(false);

            SignedAttributes.iok = 160;
            UnsignedAttributes.iok = 161; // implicit
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Version.Encode(f);
            IssuerAndSerial.Encode(f);
            DigestAlgorithm.Encode(f);
            if (SignedAttributes.k())
            {
                SignedAttributes.u(160); // implicit
                SignedAttributes.Encode(f);
            }
            SignatureAlgorithm.Encode(f);
            Signature.Encode(f);
            if (UnsignedAttributes.k())
            {
                UnsignedAttributes.u(161); // implicit
                UnsignedAttributes.Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            i = Version.hq(e, i);
            if (!Version.ion)
                return i;
            i = IssuerAndSerial.hq(e, i);
            if (!IssuerAndSerial.ion)
                return i;
            i = DigestAlgorithm.hq(e, i);
            if (!DigestAlgorithm.ion)
                return i;
            if (!signedAttributesChecked)
            {
                // When the buffer ends after the digest algorithm, the method returns before
                // signedAttributesChecked is set.
                if (i >= e.Length)
                    return i;
                CheckSignedAttributesTag(e, i);
            }
            if (SignedAttributes.k())
                i = SignedAttributes.hq(e, i);
            i = SignatureAlgorithm.hq(e, i);
            if (!SignatureAlgorithm.ion)
                return i;
            i = Signature.hq(e, i);
            if (!Signature.ion)
                return i;
            // The unsigned attributes are examined only if bytes remain. At the end of the buffer
            // this step is skipped and A still runs, with no early return as there is for the
            // signed attributes.
            if (i < e.Length)
            {
                if (!unsignedAttributesChecked) CheckUnsignedAttributesTag(e, i);
                if (UnsignedAttributes.k())
                {
                    i = UnsignedAttributes.hq(e, i);
                }
            }

            i = A(e, i);
            return i;
        }

        protected internal void CheckSignedAttributesTag(byte[] e, int i)
        {
            int v = y(e, i);
            // Only the exact byte 160 counts as signed attributes. For example, a byte of 48
            // passes false.
            if (v == 160)
                SignedAttributes.y(true);
            else
                SignedAttributes.y(false);
            signedAttributesChecked = true;
        }
        protected internal void CheckUnsignedAttributesTag(byte[] e, int i)
        {
            int v = y(e, i);
            // This check masks the byte: 161 & 160 = 160 and 160 & 160 = 160 both pass true, while
            // 4 & 160 = 0 passes false.
            if ((v & 160) == 160)
                UnsignedAttributes.y(true);
            else
                UnsignedAttributes.y(false);
            unsignedAttributesChecked = true;
        }
    }
}
