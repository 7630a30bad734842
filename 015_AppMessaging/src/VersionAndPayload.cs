/*
 * Encodes and decodes a SEQUENCE of a VersionInteger followed by a ContentInfo2 payload, in the
 * same order on both paths.
 */
using System;
using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>Wrapper class for a version followed by a content info.</summary>
    sealed class VersionAndPayload : AsnElement
    {
        internal VersionInteger Version = new VersionInteger();
        internal ContentInfo2 Payload = new ContentInfo2();

        public VersionAndPayload()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Version.Encode(f);
            Payload.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            // If the version's ion is false, the payload is never read. A is applied only after
            // both fields report ion true.
            i = Version.hq(e, i);
            if (!Version.ion)
                return i;
            i = Payload.hq(e, i);
            if (!Payload.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
