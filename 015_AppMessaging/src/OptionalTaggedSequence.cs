/*
 * Encodes and decodes a SEQUENCE of a version, an algorithm identifier, a key element and an
 * optional attribute set tagged context-specific [0]. The attribute set is written only when
 * Attributes.k() is true. On decode, its presence is decided once from the tag byte after the
 * third field.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for OneAsymmetricKey.</summary>
    class OptionalTaggedSequence : AsnElement
    {
        internal VersionInteger Version = new VersionInteger(); // version
        internal EmptyAlgorithmIdentifier2 Algorithm = new EmptyAlgorithmIdentifier2(); // privateKeyAlgorithm
        internal ZeroLengthMarker Name = new ZeroLengthMarker(); // privateKey
        internal AttributeEntrySet Attributes = new AttributeEntrySet(); // attributes
        private bool attributesChecked;

        public OptionalTaggedSequence()
        {
            iok = 48; // SEQUENCE
            // The constructor calls Attributes.y(false), and CheckAttributesTag is the only place
            // shown that calls y(true), which it does only on tag 160.
            Attributes.y(false);

            Attributes.iok = 160; // Context Specific 0
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Version.Encode(f);
            Algorithm.Encode(f);
            Name.Encode(f);
            if (Attributes.k())
            {
                Attributes.u(160); // Context specific 0
                Attributes.Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            // j is the start index plus m. If the index after Name equals j, the attributes step
            // is skipped entirely and A is applied straight away.
            int j = i + m;
            i = Version.hq(e, i);
            if (!Version.ion)
                return i;
            i = Algorithm.hq(e, i);
            if (!Algorithm.ion)
                return i;
            i = Name.hq(e, i);
            if (!Name.ion)
                return i;
            if (i == j)
            {
                i = A(e, i);
                return i;
            }
            // If the buffer ends here, the method returns before attributesChecked is set, so a
            // later call repeats the check.
            if (!attributesChecked)
            {
                if (i >= e.Length)
                    return i;
                CheckAttributesTag(e, i);
            }
            if (Attributes.k())
                i = Attributes.hq(e, i);
            i = A(e, i);
            return i;
        }

        private void CheckAttributesTag(byte[] e, int i)
        {
            // Only byte 160 calls y(true). Any other byte makes no call, so Attributes keeps
            // whatever state it had.
            int v = y(e, i);
            if (v == 160)
                Attributes.y(true);
            attributesChecked = true;
        }
    }
}
