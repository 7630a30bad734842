/*
 * Encodes a SEQUENCE of GeneralName entries and supplies new GeneralName instances through
 * NewElement.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for SubjectAltName General Names.</summary>
    sealed class GeneralNameSet : AsnSequenceBase
    {
        public GeneralNameSet()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // A non-GeneralName entry throws MailException 222 before e is written. Each
            // GeneralName's own Encode can still throw for kinds it does not support.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is GeneralName))
                {
                    throw new MailException(222, "Type validation error in Extensions.");
                }
                ((GeneralName)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new GeneralName();
        }
    }
}
