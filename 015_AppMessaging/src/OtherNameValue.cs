/*
 * Decodes an OtherName SEQUENCE whose value type depends on its object identifier. One identifier
 * string decodes the explicitly tagged value as DataContent, and another decodes it as a
 * NullElement. Encode writes the identifier and the tagged value in order and wraps them in iok.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for OtherName.</summary>
    sealed class OtherNameValue : AsnElement
    {
        internal KeyPurposeEntry ContentType = new KeyPurposeEntry();
        /// <summary>
        /// TaggedValue is built with 160, the context-specific [0] tag. The element type inside it
        /// is chosen only during decoding.
        /// </summary>
        internal ExplicitTaggedValue TaggedValue = new ExplicitTaggedValue(160);

        public OtherNameValue()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer i = new Asn1Buffer();
            ContentType.Encode(i);
            TaggedValue.Encode(i);
            i.SetEncodingTag(iok);
            e.WriteBlock(i.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            // If the identifier's ion is false, the index reached is returned without touching
            // TaggedValue.
            i = ContentType.hq(e, i);
            if (!ContentType.ion)
                return i;

            if (ContentType.h.Equals("1.3.6.1.4.1.311.20.2.3"))
            {
                i = TaggedValue.DecodeExplicitValue(e, i, new DataContent());
                if (!TaggedValue.ion)
                    return i;
            }
            else if (ContentType.h.Equals("1.3.6.1.4.1.311.25.1"))
            {
                i = TaggedValue.DecodeExplicitValue(e, i, new NullElement());
                if (!TaggedValue.ion)
                    return i;
            }
            else
            {
                new MailException(224, "Unrecognized Content-Type object identifier " + ContentType.h);
            }

            i = A(e, i);
            return i;
        }
    }
}
