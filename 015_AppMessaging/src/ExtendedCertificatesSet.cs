/*
 * Encodes a SET (tag 49 by default) of certificate entries, each encoded as an
 * ExtendedCertificateOrCertificate, and creates that type for new entries through NewElement.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for ExtendedCertificatesAndCertificates.</summary>
    sealed class ExtendedCertificatesSet : AsnSequenceBase
    {
        public ExtendedCertificatesSet()
        {
            iok = 49; // SET
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // Each entry is encoded into the temporary buffer f. Only after the loop is f tagged
            // and written to e as a single block.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is AsnElement))
                {
                    throw new MailException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
                }
                ((ExtendedCertificateOrCertificate)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new ExtendedCertificateOrCertificate();
        }
    }
}
