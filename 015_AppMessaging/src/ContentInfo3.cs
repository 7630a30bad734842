/*
 * Encodes and decodes a SEQUENCE of a version, a content type identifier and tagged content, in
 * that order on both paths. The second constructor replaces the default content with one built
 * from an EncodableSource; the other two fields keep their defaults.
 */
using System;
using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>Wrapper class for a versioned content info.</summary>
    sealed class ContentInfo3 : AsnElement
    {
        internal VersionInteger Version = new VersionInteger();
        internal ContentTypeIdentifier2 ContentType = new ContentTypeIdentifier2();
        internal TaggedContentInfo Content = new TaggedContentInfo();

        public ContentInfo3()
        {
            iok = 48; // SEQUENCE
        }

        public ContentInfo3(EncodableSource e)
        {
            iok = 48; // SEQUENCE
            Content = new TaggedContentInfo(e);
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Version.Encode(f);
            ContentType.Encode(f);
            Content.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(byte[] e, int i)
        {
            // Decoding stops at the first field whose ion is false and returns the index reached.
            // A runs only after all three fields succeed.
            i = Version.hq(e, i);
            if (!Version.ion)
                return i;
            i = ContentType.hq(e, i);
            if (!ContentType.ion)
                return i;
            i = Content.hq(e, i);
            if (!Content.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
