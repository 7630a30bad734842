using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for OtherPrimeInfos.</summary>
    sealed class OtherPrimeInfosSet : AsnSequenceBase
    {
        /// <summary>
        /// Each entry is one prime triple; the entries sit under a SEQUENCE tag in insertion order.
        /// </summary>
        public OtherPrimeInfosSet()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // Any non-OtherPrimeInfo member aborts the encode with error 222.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is OtherPrimeInfo))
                {
                    throw new MailException(222, "Type validation error in OtherPrimeInfos.");
                }
                ((OtherPrimeInfo)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new OtherPrimeInfo();
        }
    }
}
