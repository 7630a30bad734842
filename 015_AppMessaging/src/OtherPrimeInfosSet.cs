/*
 * Holds a SEQUENCE of OtherPrimeInfo children. Encode writes each child in order into an inner
 * buffer and wraps it under ExpectedTag, while CreateChild returns a fresh OtherPrimeInfo on every
 * call.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for OtherPrimeInfos.</summary>
    sealed class OtherPrimeInfosSet : ConstructedElement2
    {
        public OtherPrimeInfosSet()
        {
            ExpectedTag = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            for (int i = 0; i < Children.Size(); i++)
            {
                // Any child of another type stops encoding with error 222 before anything is
                // written to e.
                if (!(Children.Get(i) is OtherPrimeInfo))
                {
                    throw new MailException(222, "Type validation error in OtherPrimeInfos.");
                }
                ((OtherPrimeInfo)Children.Get(i)).Encode(f);
            }
            f.SetEncodingTag(ExpectedTag);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override Asn1Element CreateChild()
        {
            return new OtherPrimeInfo();
        }
    }
}
