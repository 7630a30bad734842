/*
 * Encodes and decodes a two-part SEQUENCE: an algorithm identifier followed by a NULL parameters
 * element. Encode writes both parts into a fresh buffer, tags it with iok and writes it to the
 * target as one block. Decode reads the same two parts in the same order.
 */
namespace App.Messaging
{
    /// <summary>Wrapper class for an algorithm identifier with parameters.</summary>
    class AlgorithmIdentifierWithParameters : AsnElement
    {
        internal EmptyAlgorithmParameters Algorithm = new EmptyAlgorithmParameters();
        internal NullElement Parameters = new NullElement();

        public AlgorithmIdentifierWithParameters()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer i = new Asn1Buffer();
            Algorithm.Encode(i);
            Parameters.Encode(i);
            i.SetEncodingTag(iok);
            e.WriteBlock(i.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            // Each hq result becomes the new index. If a part's ion is false, the index reached so
            // far is returned and the later part and A are skipped.
            i = Algorithm.hq(e, i);
            if (!Algorithm.ion)
                return i;
            i = Parameters.hq(e, i);
            if (!Parameters.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
