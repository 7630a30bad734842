/*
 * Encodes and decodes a SEQUENCE of two IntegerValue fields, First then Second. Decode stops at
 * the first field whose ion is false and returns the index reached so far. A runs only when both
 * fields succeed.
 */
namespace App.Messaging
{
    /// <summary>Wrapper class for a pair of INTEGER values.</summary>
    sealed class IntegerPair : AsnElement
    {
        internal IntegerValue First = new IntegerValue();
        internal IntegerValue Second = new IntegerValue();

        public IntegerPair()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer i = new Asn1Buffer();
            First.Encode(i);
            Second.Encode(i);
            i.SetEncodingTag(iok);
            e.WriteBlock(i.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            i = First.hq(e, i);
            if (!First.ion)
                return i;
            i = Second.hq(e, i);
            if (!Second.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
