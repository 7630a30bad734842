/*
 * Encodes and decodes a SEQUENCE of nine integer fields followed by an optional
 * OtherPrimeInfosSet. Encode writes the fields in a fixed order and adds the set only when it is
 * marked present. DecodeContent reads the fields in that same order and stops at the first
 * incomplete one. It then peeks at the next byte to decide whether the optional set follows,
 * before finishing with SkipEndOfContents.
 */
using System;


namespace App.Messaging
{
    /// <summary>Wrapper class for RSAPrivateKey.</summary>
    sealed class RsaPrivateKey : Asn1Element
    {
        /// <summary>
        /// Set once the byte after Coefficient has been inspected, so a later DecodeContent call on
        /// the same instance trusts the earlier result instead of peeking again.
        /// </summary>
        private bool otherPrimeInfosChecked;
        internal IntegerElement Version = new IntegerElement(); // version
        internal BigIntegerElement Modulus = new BigIntegerElement(); // modulus
        internal BigIntegerElement PublicExponent = new BigIntegerElement(); // publicExponent
        internal BigIntegerElement PrivateExponent = new BigIntegerElement(); // privateExponent
        internal BigIntegerElement Prime1 = new BigIntegerElement(); // prime1
        internal BigIntegerElement Prime2 = new BigIntegerElement(); // prime2
        internal BigIntegerElement Exponent1 = new BigIntegerElement(); // exponent1
        internal BigIntegerElement Exponent2 = new BigIntegerElement(); // exponent2
        internal BigIntegerElement Coefficient = new BigIntegerElement(); // coefficient
        internal OtherPrimeInfosSet OtherPrimeInfos = new OtherPrimeInfosSet(); // otherPrimeInfo OPTIONAL

        public RsaPrivateKey()
        {
            ExpectedTag = 48; // SEQUENCE
        }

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
            if (OtherPrimeInfos.IsPresent())
            {
                // On encode the optional block is given tag 48, the SEQUENCE tag Decode accepts.
                OtherPrimeInfos.SetExpectedTag(48); // SEQUENCE
                OtherPrimeInfos.Encode(f);
            }
            f.SetEncodingTag(ExpectedTag);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int DecodeContent(byte[] e, int i)
        {
            // The decode order must match Encode. Each incomplete field returns the offset reached
            // so far, and the fields after it are not touched.
            i = Version.Decode(e, i);
            if (!Version.IsComplete)
                return i;
            i = Modulus.Decode(e, i);
            if (!Modulus.IsComplete)
                return i;
            i = PublicExponent.Decode(e, i);
            if (!PublicExponent.IsComplete)
                return i;
            i = PrivateExponent.Decode(e, i);
            if (!PrivateExponent.IsComplete)
                return i;
            i = Prime1.Decode(e, i);
            if (!Prime1.IsComplete)
                return i;
            i = Prime2.Decode(e, i);
            if (!Prime2.IsComplete)
                return i;
            i = Exponent1.Decode(e, i);
            if (!Exponent1.IsComplete)
                return i;
            i = Exponent2.Decode(e, i);
            if (!Exponent2.IsComplete)
                return i;
            i = Coefficient.Decode(e, i);
            if (!Coefficient.IsComplete)
                return i;
            if (!otherPrimeInfosChecked)
            {
                // When the input ends right after Coefficient, the flag stays false, so a later
                // call on a longer buffer still checks for the optional set.
                if (i >= e.Length)
                    return SkipEndOfContents(e, i);
                CheckOtherPrimeInfosTag(e, i);
            }
            // Present is set either by the peek or earlier by the caller, as Encode also relies on
            // it.
            if (OtherPrimeInfos.IsPresent())
            {
                i = OtherPrimeInfos.Decode(e, i);
            }
            i = SkipEndOfContents(e, i);
            return i;
        }

        private void CheckOtherPrimeInfosTag(byte[] e, int i)
        {
            // Only a next byte of 48 marks the set present. Any other byte leaves it absent, and
            // those bytes are left for SkipEndOfContents.
            int v = ReadByteAt(e, i);
            if (v == 48)
                OtherPrimeInfos.SetPresent(true);
            otherPrimeInfosChecked = true;
        }
    }
}
