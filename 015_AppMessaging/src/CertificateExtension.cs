/*
 * Encodes and decodes a certificate extension SEQUENCE: an object identifier, an optional critical
 * flag and a NULL value. The flag is written only when Critical.k() is true. On decode, its
 * presence is decided once by looking at the tag byte that follows the identifier.
 */
namespace App.Messaging
{
    /// <summary>Wrapper class for Extension.</summary>
    sealed class CertificateExtension : AsnElement
    {
        internal KeyPurposeEntry ObjectId = new KeyPurposeEntry();
        internal AsnElement Critical = new AsnElement();
        internal NullElement Value = new NullElement();

        private bool criticalChecked;

        public CertificateExtension()
        {
            iok = 48; // SEQUENCE
            // Critical starts with u(1), the same value that CheckCriticalTag later compares the
            // next byte against.
            Critical.u(1);
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer i = new Asn1Buffer();
            ObjectId.Encode(i);
            if (Critical.k())
            {
                Critical.Encode(i);
            }
            Value.Encode(i);
            i.SetEncodingTag(iok);
            e.WriteBlock(i.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            i = ObjectId.hq(e, i);
            if (!ObjectId.ion)
                return i;
            // If the buffer ends right after the identifier, the method returns without setting
            // criticalChecked, so a later call still runs the check.
            if (!criticalChecked)
            {
                if (i >= e.Length)
                    return i;
                CheckCriticalTag(e, i);
            }
            if (Critical.k())
            {
                i = Critical.hq(e, i);
            }
            i = Value.hq(e, i);
            if (!Value.ion)
                return i;
            i = A(e, i);
            return i;
        }

        private void CheckCriticalTag(byte[] e, int i)
        {
            // Tag byte 1 (BOOLEAN in ASN.1) passes true to Critical.y, and any other byte passes
            // false.
            int v = y(e, i);
            if (v == 1)
                Critical.y(true);
            else
                Critical.y(false);
            criticalChecked = true;
        }
    }
}
