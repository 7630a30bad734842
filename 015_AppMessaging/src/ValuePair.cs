/*
 * Encodes and decodes a SEQUENCE of two IntegerValue fields, Left then Right. Both paths use the
 * same order and the same structure as IntegerPair.
 */
namespace App.Messaging
{
    /// <summary>Wrapper class for a pair of INTEGER values.</summary>
    sealed class ValuePair : AsnElement
    {
        internal IntegerValue Left = new IntegerValue(); // INTEGER
        internal IntegerValue Right = new IntegerValue(); // INTEGER

        public ValuePair()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Left.Encode(f);
            Right.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            // A false ion on Left or Right returns the index reached without reading further. A
            // runs only after both fields succeed.
            i = Left.hq(e, i);
            if (!Left.ion)
                return i;
            i = Right.hq(e, i);
            if (!Right.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
