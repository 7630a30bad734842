/*
 * Encodes a SEQUENCE of certificate extensions, requiring every entry to be a
 * CertificateExtension, and supplies new CertificateExtension instances through NewElement.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for Extensions.</summary>
    sealed class CertificateExtensionSet : AsnSequenceBase
    {
        public CertificateExtensionSet()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // Entries are encoded into the temporary buffer f, so a type mismatch throws
            // MailException 222 before anything is written to e.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is CertificateExtension))
                {
                    throw new MailException(222, "Type validation error in Extensions.");
                }
                ((CertificateExtension)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new CertificateExtension();
        }
    }
}
