/*
 * Converts one tagged alternative name between its text form and its encoded bytes. Encode uses
 * the low four bits of iok to pick how Text is written, and then wraps the content under tag iok.
 * hq does the reverse: it picks a child element by the same four bits, lets that child read the
 * content, and on success rebuilds Text, iok and TagNumber.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for GeneralName.</summary>
    sealed class GeneralName : AsnElement
    {
        internal int TagNumber;
        internal String Text = "";

        public GeneralName()
        {
            iok = 160;
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            f.SetEncodingTag(iok);
            // The default iok of 160 (0xA0) has low bits 0, so Encode throws unless iok was
            // changed first, for example by hq.
            TagNumber = (iok & 0x0F);
            int i = (iok & 0x0F);
            switch (i)
            {
                case 1: // rfc822Name
                case 2: // dNSName
                case 6: // uniformResourceIdentifier
                    f.WriteRaw(StringUtilities.ToBytes(Text));
                    break;
                case 7: // iPAddress
                    // Only text with four dotted parts is accepted: "1.2.3" splits into three
                    // parts and throws, and a non-numeric part makes int.Parse throw.
                    String[] ws = StringUtilities.Split(Text, ".");
                    if (ws.Length != 4)
                    {
                        throw new MailException(Text + " not supported");
                    }
                    Byte[] ip = new Byte[4];
                    // Each part keeps only its low eight bits, so "300" is written as 44.
                    ip[0] = (byte)(int.Parse(ws[0]) & 0xff);
                    ip[1] = (byte)(int.Parse(ws[1]) & 0xff);
                    ip[2] = (byte)(int.Parse(ws[2]) & 0xff);
                    ip[3] = (byte)(int.Parse(ws[3]) & 0xff);
                    f.WriteRaw(ip);
                    break;
                default:
                    throw new MailException("SubjectAltName:" + iok + " not supported.");
            }
            e.WriteBlock(f.EncodeContent());
        }

        public override int hq(Byte[] e, int i)
        {
            // At or past the end of the input nothing is read, and the offset comes back
            // unchanged.
            if (i >= e.Length)
                return i;
            int j = i;
            AsnElement k = null;
            int l = (y(e, i) & 0x0F);
            TagNumber = l;
            // Kinds other than 0, 1, 2, 6 and 7 are read as raw content.
            switch (l)
            {
                case 0:
                    k = new OtherNameValue();
                    break;
                case 1:
                    k = new OctetStringElement();
                    break;
                case 2:
                    k = new OctetStringElement();
                    break;
                case 6:
                    k = new OctetStringElement();
                    break;
                case 7:
                    k = new NullElement();
                    break;
                default:
                    k = new NullElement();
                    break;
            }
            // Stores the kind with the high bit set, so a decoded kind 2 gives iok 130, whose low
            // bits send a later Encode down the text path.
            iok = (l | 128);
            k.u(y(e, i));
            i = k.hq(e, i);
            // When the child is incomplete, the starting offset is returned, so the caller sees no
            // bytes consumed.
            if (!k.ion)
                return j;

            // decode the string out, depending on the type
            if (l == 0 && ((OtherNameValue) k).ContentType.h.Equals("1.3.6.1.4.1.311.20.2.3"))
            {
                Byte[] n = (((OtherNameValue) k).TaggedValue.Inner).iol;
                int o;
                // The text ends at the first zero byte, or at the end of the array if there is
                // none.
                for (o = 0; o < n.Length && n[o] != 0; o++) ;
                Text = StringUtilities.GetString(n, 0, o);
            }
            else if (l == 7)
            {
                if (k.iol.Length != 4)
                {
                    throw new MailException(446, "Error decoding.");
                }
                Text = (k.iol[0] & 0xff) + "." + (k.iol[1] & 0xff) + "." + (k.iol[2] & 0xff) + "." + (k.iol[3] & 0xff);
            }
            else
            {
                Text = StringUtilities.ToText(k.iol);
            }
            E = k.E;
            m = k.m;
            i = A(e, i);
            return i;
        }
    }
}
