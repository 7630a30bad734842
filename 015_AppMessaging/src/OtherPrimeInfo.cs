/*
 * Encodes and decodes a SEQUENCE of three big integers, Prime, Exponent and Coefficient, in that
 * fixed order. DecodeContent reads each in turn and returns the current index as soon as one
 * reports IsComplete false. SkipEndOfContents is called only after all three are complete.
 */
namespace App.Messaging
{
    /// <summary>Wrapper class for OtherPrimeInfo.</summary>
    sealed class OtherPrimeInfo : Asn1Element
    {
        internal BigIntegerElement Prime = new BigIntegerElement(); // prime
        internal BigIntegerElement Exponent = new BigIntegerElement(); // exponent
        internal BigIntegerElement Coefficient = new BigIntegerElement(); // coefficient

        public OtherPrimeInfo()
        {
            ExpectedTag = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Prime.Encode(f);
            Exponent.Encode(f);
            Coefficient.Encode(f);
            // The tagged block reaches e only after all three values have been written into the
            // temporary buffer f.
            f.SetEncodingTag(ExpectedTag);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int DecodeContent(byte[] e, int i)
        {
            i = Prime.Decode(e, i);
            if (!Prime.IsComplete)
                return i;
            i = Exponent.Decode(e, i);
            if (!Exponent.IsComplete)
                return i;
            i = Coefficient.Decode(e, i);
            if (!Coefficient.IsComplete)
                return i;

            i = SkipEndOfContents(e, i);
            return i;
        }
    }
}
