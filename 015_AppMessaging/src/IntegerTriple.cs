/*
 * Encodes and decodes a SEQUENCE of three IntegerValue fields in the fixed order First, Second,
 * Third, which both paths share.
 */
using System.Security.Cryptography;


namespace App.Messaging
{
    /// <summary>Wrapper class for three INTEGER values.</summary>
    sealed class IntegerTriple : AsnElement
    {
        internal IntegerValue First = new IntegerValue();
        internal IntegerValue Second = new IntegerValue();
        internal IntegerValue Third = new IntegerValue();

        public IntegerTriple()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer i = new Asn1Buffer();
            First.Encode(i);
            Second.Encode(i);
            Third.Encode(i);
            i.SetEncodingTag(iok);
            e.WriteBlock(i.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            // Each hq result becomes the new index. A false ion on any field returns that index at
            // once, leaving the later fields and A unread.
            i = First.hq(e, i);
            if (!First.ion)
                return i;
            i = Second.hq(e, i);
            if (!Second.ion)
                return i;
            i = Third.hq(e, i);
            if (!Third.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
