/*
 * Encodes and decodes a SEQUENCE of a digest algorithm identifier followed by an EmptyMarker
 * parameters element. Both paths handle the two fields in the same order. Decode returns the
 * current index early if either field's ion is false, and runs A only after both fields succeed.
 */
namespace App.Messaging
{
    /// <summary>Wrapper class for a digest algorithm with its parameters.</summary>
    sealed class DigestAlgorithmWithParameters : AsnElement
    {
        internal DigestAlgorithmIdentifier3 DigestAlgorithm = new DigestAlgorithmIdentifier3();
        internal EmptyMarker Parameters = new EmptyMarker();

        public DigestAlgorithmWithParameters()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            DigestAlgorithm.Encode(f);
            Parameters.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            i = DigestAlgorithm.hq(e, i);
            if (!DigestAlgorithm.ion)
                return i;
            i = Parameters.hq(e, i);
            if (!Parameters.ion)
                return i;
            i = A(e, i);
            return i;
        }
    }
}
