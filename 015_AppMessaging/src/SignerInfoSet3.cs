/*
 * Encodes a SET of SignerInfo3 entries, rejecting any other type with MailException 222, and
 * supplies new SignerInfo3 entries through NewElement.
 */
using System;

namespace App.Messaging
{
    sealed class SignerInfoSet3 : AsnSequenceBase
    {
        public SignerInfoSet3()
        {
            iok = 49; // SET
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            // All entries are encoded into f before the SET tag is applied and the block is
            // written to e.
            for (int i = 0; i < h.v(); i++)
            {
                if (!(h.v(i) is SignerInfo3))
                {
                    throw new MailException(222, "Type validation error in SignerInfos.");
                }
                ((SignerInfo3)h.v(i)).Encode(f);
            }
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override AsnElement NewElement()
        {
            return new SignerInfo3();
        }
    }
}
