/*
 * Encodes and decodes a SEQUENCE of a PrivateKeyHeader, a signature algorithm identifier and a
 * KeyUsageExtension, in that order on both paths. Decode returns the index reached as soon as any
 * part's ion is false. The algorithm, key and A are read only after the header succeeds.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for a header, algorithm and key sequence.</summary>
    sealed class PrivateKeyWrapper : AsnElement
    {
        internal PrivateKeyHeader Header = new PrivateKeyHeader();
        internal SignatureAlgorithmIdentifier Algorithm = new SignatureAlgorithmIdentifier();
        internal KeyUsageExtension Key = new KeyUsageExtension();

        public PrivateKeyWrapper()
        {
            iok = 48; // SEQUENCE
        }

        public override void Encode(Asn1Buffer e)
        {
            Asn1Buffer f = new Asn1Buffer();
            Header.Encode(f);
            Algorithm.Encode(f);
            Key.Encode(f);
            f.SetEncodingTag(iok);
            e.WriteBlock(f.EncodeContent());
        }

        protected internal override int Decode(Byte[] e, int i)
        {
            i = Header.hq(e, i);
            if (!Header.ion)
                return i;
            i = Algorithm.hq(e, i);
            if (!Algorithm.ion)
                return i;
            i = Key.hq(e, i);
            if (!Key.ion)
                return i;

            i = A(e, i);
            return i;
        }
    }
}
