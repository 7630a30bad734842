namespace App.Messaging
{
    /// <summary>Wrapper class for OtherPrimeInfo.</summary>
    sealed class OtherPrimeInfo : AsnElement
    {
        internal BigIntegerField Prime = new BigIntegerField(); // prime
        internal BigIntegerField Exponent = new BigIntegerField(); // exponent
        internal BigIntegerField Coefficient = new BigIntegerField(); // coefficient

        /// <summary>
        /// Three big integers that must all be present, in the order prime, exponent, coefficient.
        /// </summary>
        public OtherPrimeInfo()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Prime.Encode(f);
            Exponent.Encode(f);
            Coefficient.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        /// <summary>
        /// The first field that fails ends decoding at the offset reached.
        /// </summary>
        protected internal override int Decode(byte[] e, int i)
        {
            i = Prime.hq(e, i);
            if (!Prime.ion)
                return i;
            i = Exponent.hq(e, i);
            if (!Exponent.ion)
                return i;
            i = Coefficient.hq(e, i);
            if (!Coefficient.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
