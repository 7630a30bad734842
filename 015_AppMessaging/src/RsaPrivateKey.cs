using System;


namespace App.Messaging
{
    /// <summary>Wrapper class for RSAPrivateKey.</summary>
    sealed class RsaPrivateKey : AsnElement
    {
        private bool otherPrimeInfosChecked;
        internal VersionInteger Version = new VersionInteger(); // version
        internal IntegerValue Modulus = new IntegerValue(); // modulus
        internal IntegerValue PublicExponent = new IntegerValue(); // publicExponent
        internal IntegerValue PrivateExponent = new IntegerValue(); // privateExponent
        internal IntegerValue Prime1 = new IntegerValue(); // prime1
        internal IntegerValue Prime2 = new IntegerValue(); // prime2
        internal IntegerValue Exponent1 = new IntegerValue(); // exponent1
        internal IntegerValue Exponent2 = new IntegerValue(); // exponent2
        internal IntegerValue Coefficient = new IntegerValue(); // coefficient
        internal OtherPrimeInfosSet OtherPrimeInfos = new OtherPrimeInfosSet(); // otherPrimeInfo OPTIONAL

        /// <summary>
        /// The otherPrimeInfo field starts in whatever presence state its own default gives it.
        /// </summary>
        public RsaPrivateKey()
        {
            iok = 48; // SEQUENCE
        }

        /// <summary>
        /// The nine integers are written in a fixed order that Decode reads back one for one.
        /// </summary>
        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Version.Encode(f);
            Modulus.Encode(f);
            PublicExponent.Encode(f);
            PrivateExponent.Encode(f);
            Prime1.Encode(f);
            Prime2.Encode(f);
            Exponent1.Encode(f);
            Exponent2.Encode(f);
            Coefficient.Encode(f);
            if (OtherPrimeInfos.k())
            {
                // On encode the optional block is given tag 160, while Decode only accepts it
                // under tag 48, so an encoded key with other primes does not read back into the
                // same form.
                OtherPrimeInfos.u(160); // context specific
                OtherPrimeInfos.Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            i = Version.hq(e, i);
            if (!Version.ion)
                return i;
            i = Modulus.hq(e, i);
            if (!Modulus.ion)
                return i;
            i = PublicExponent.hq(e, i);
            if (!PublicExponent.ion)
                return i;
            i = PrivateExponent.hq(e, i);
            if (!PrivateExponent.ion)
                return i;
            i = Prime1.hq(e, i);
            if (!Prime1.ion)
                return i;
            i = Prime2.hq(e, i);
            if (!Prime2.ion)
                return i;
            i = Exponent1.hq(e, i);
            if (!Exponent1.ion)
                return i;
            i = Exponent2.hq(e, i);
            if (!Exponent2.ion)
                return i;
            i = Coefficient.hq(e, i);
            if (!Coefficient.ion)
                return i;
            if (!otherPrimeInfosChecked)
            {
                // Unlike the other optional probes, running out of bytes here still calls A before
                // returning.
                if (i >= e.Length)
                    return A(e, i);
                CheckOtherPrimeInfosTag(e, i);
            }
            if (OtherPrimeInfos.k())
            {
                i = OtherPrimeInfos.hq(e, i);
            }
            i = A(e, i);
            return i;
        }

        private void CheckOtherPrimeInfosTag(byte[] e, int i)
        {
            int v = y(e, i);
            // Only a SEQUENCE tag (48) switches the other-primes block on; it is never switched
            // off here.
            if (v == 48)
                OtherPrimeInfos.y(true);
            otherPrimeInfosChecked = true;
        }
    }
}
