/*
 * Encodes a SET of digest algorithm identifiers, requiring every entry to be a
 * DigestAlgorithmIdentifier3, and creates that type for new entries through NewElement.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for DigestAlgorithmIdentifiers (SET).</summary>
    sealed class DigestAlgorithmIdentifierSet2 : AsnSequenceBase
    {
        public DigestAlgorithmIdentifierSet2()
        {
            iok = 49; // SET
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // A wrong entry type throws MailException 222 before anything reaches e, because all
            // output goes to the temporary buffer f first.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is DigestAlgorithmIdentifier3))
                {
                    throw new MailException(222, "Type validation error in DigestAlgorithmIdentifiers.");
                }
                ((DigestAlgorithmIdentifier3)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new DigestAlgorithmIdentifier3();
        }
    }
}
