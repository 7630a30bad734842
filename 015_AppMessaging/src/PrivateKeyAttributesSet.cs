/*
 * Encodes a SEQUENCE of attribute entries, each of which must be an AttributeEntry, and supplies
 * AttributeEntry instances through NewElement.
 */
using System;


namespace App.Messaging
{
    /// <summary>Wrapper class for PrivateKeyAttributes.</summary>
    sealed class PrivateKeyAttributesSet : AsnSequenceBase
    {
        public PrivateKeyAttributesSet()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // The type check throws MailException 222 on the first mismatch, before the temporary
            // buffer f is written to e.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is AttributeEntry))
                {
                    throw new MailException(222, "Type validation error in PrivateKeyAttributes.");
                }
                ((AttributeEntry)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new AttributeEntry();
        }
    }
}
