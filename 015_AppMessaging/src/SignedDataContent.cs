/*
 * Encodes and decodes a SignedData SEQUENCE: version, digest algorithm set, content info, optional
 * certificates [0], optional CRLs [1] and signer infos. Each optional part is written only when
 * its k() is true, and it is retagged 160 or 161 just before encoding. On decode, presence of each
 * optional part is decided once, by comparing the next byte with that part's tag.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for SignedData.</summary>
    sealed class SignedDataContent : AsnElement
    {
        /// <summary>
        /// These flags make each tag check run at most once per instance. They stay false if the
        /// buffer ends before the check.
        /// </summary>
        private bool certificatesChecked;
        private bool crlsChecked;

        internal VersionInteger Version = new VersionInteger();
        internal DigestAlgorithmIdentifierSet2 DigestAlgorithms = new DigestAlgorithmIdentifierSet2();
        internal TaggedContentInfo ContentInfo = new TaggedContentInfo();

        // [0] optional
        internal ExtendedCertificatesSet Certificates = new ExtendedCertificatesSet();

        // [1] optional
        internal ExplicitTaggedField Crls = new ExplicitTaggedField();

        internal SignerInfoSet3 SignerInfos = new SignerInfoSet3();


        public SignedDataContent()
        {
            iok = 48; // SEQUENCE
            Certificates.iok = 160; // [0]
            Crls.y(false);
        }

        /// <summary>
        /// The setup matches the default constructor, except that ContentInfo is built from the
        /// given EncodableSource.
        /// </summary>
        public SignedDataContent(EncodableSource e)
        {
            ContentInfo = new TaggedContentInfo(e);
            iok = 48; // SEQUENCE
            Certificates.iok = 160; // [0]
            Crls.y(false);
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // Version.H is set to 1 on every encode, overwriting any value assigned earlier or
            // read during decoding.
            Version.H = 1;
            Version.Encode(f);
            DigestAlgorithms.Encode(f);
            ContentInfo.Encode(f);
            if (Certificates.k())
            {
                Certificates.u(160);
                Certificates.Encode(f);
            }
            if (Crls.k())
            {
                Crls.u(161);
                Crls.Encode(f);
            }
            SignerInfos.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            i = Version.hq(e, i);
            if (!Version.ion)
                return i;
            i = DigestAlgorithms.hq(e, i);
            if (!DigestAlgorithms.ion)
                return i;
            i = ContentInfo.hq(e, i);
            if (!ContentInfo.ion)
                return i;
            // If the buffer ends right after ContentInfo, the index is returned before either
            // optional check, leaving both flags false.
            if (!certificatesChecked)
            {
                if (i >= e.Length)
                    return i;
                CheckCertificatesTag(e, i);
            }
            if (Certificates.k())
                i = Certificates.hq(e, i);
            if (!crlsChecked)
            {
                if (i >= e.Length)
                    return i;
                CheckCrlsTag(e, i);
            }
            if (Crls.k())
                i = Crls.hq(e, i);
            i = SignerInfos.hq(e, i);
            if (!SignerInfos.ion)
                return i;
            i = A(e, i);
            return i;
        }

        private void CheckCertificatesTag(byte[] e, int i)
        {
            // Byte 160 passes true to Certificates.y, and any other byte passes false. For
            // example, a next byte of 161 means there are no certificates, and the CRL check then
            // sees that same byte.
            int v = y(e, i);
            if (v == 160)
                Certificates.y(true);
            else
                Certificates.y(false);
            certificatesChecked = true;
        }

        private void CheckCrlsTag(byte[] e, int i)
        {
            // Byte 161 passes true to Crls.y, and anything else passes false. A next byte of 49
            // therefore means that neither optional part was present.
            int v = y(e, i);
            if (v == 161)
                Crls.y(true);
            else
                Crls.y(false);
            crlsChecked = true;
        }
    }
}
