/*
 * Encodes a SEQUENCE of key purpose entries, each of which must be a KeyPurposeEntry, and creates
 * KeyPurposeEntry instances through NewElement.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for ExtKeyUsage.</summary>
    sealed class ExtendedKeyUsageSet : AsnSequenceBase
    {
        public ExtendedKeyUsageSet()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // An entry of any other type throws MailException 222. Because output collects in f, e
            // receives nothing in that case.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is KeyPurposeEntry))
                {
                    throw new MailException(222, "Type validation error in ExtKeyUsage.");
                }
                ((KeyPurposeEntry)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new KeyPurposeEntry();
        }
    }
}
