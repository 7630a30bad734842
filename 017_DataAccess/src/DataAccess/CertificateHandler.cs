/*
 * Holds a key made of a pair value, a single big number, or both, plus the context record that
 * Open needs. Open turns a string into a codec and, for each part that is set, stores a derived
 * value in Footer or Header. Flags and at least one part must be assigned before Open is called.
 * The static helpers do several jobs: they write and read a pair as a marker byte followed by two
 * equal-width fields, build a context from a named table entry, map names case-insensitively, and
 * turn a context back into byte arrays for comparison.
 */
using System;

namespace DataAccess
{
	internal abstract class CertificateHandler : CodecBase
	{

        /// <summary>
        /// Open needs at least one of these two parts, and if both are set it fills both Footer and
        /// Header. GetFlags looks at SecondaryPart first.
        /// </summary>
        protected internal ConnectionPair2 PrimaryPart = null;
        protected internal BigNumber4 SecondaryPart = null;
        protected internal RequestContext Flags = null;


        protected internal CertificateHandler()
        {
            base.Version = 3;
        }

        /// <summary>
        /// Every failure inside the try block is replaced by the same ProtocolException with code
        /// 280. That includes a codec that is not a SqlExpression2: the as cast then yields null,
        /// and the call on it throws NullReferenceException, which is caught.
        /// </summary>
        protected internal void Open(string value)
        {
            object codec;
            if (this.Flags == null)
                throw new ProtocolException(280, ResponseParser.DecodeStringAlternate(2, 333548171, 'à'));
            if (this.PrimaryPart == null && this.SecondaryPart == null)
                throw new ProtocolException(280, MelmeTro.Formatters.toitalic.DecodeString(991516838, 'Ý', 2));
            try
            {
                codec = CodecBase.CreateCodec(nsoftware.IPWorks.ECertMgr.DecodeString(4, 3, 675226096), value);

                if (this.PrimaryPart != null)
                    base.Footer = (codec as SqlExpression2).Visit(new RequestHandler(this.PrimaryPart, this.Flags));
                if (this.SecondaryPart != null)
                    this.Header = (codec as SqlExpression2).Render(new SessionPair(this.SecondaryPart, this.Flags));
            }
            catch (Exception)
            {
                throw new ProtocolException(280, ResponseParser.DecodeStringAlternate(5, 333548883, '§'));
            }
        }



        /// <summary>
        /// Returns the bit length of SecondaryPart, or else of the left half of PrimaryPart, or 0
        /// when neither part is set.
        /// </summary>
        public override int GetFlags()
        {
            int r = 0;
            if (this.SecondaryPart != null)
                r = this.SecondaryPart.GetBitLength();
            else if (this.PrimaryPart != null)
                r = this.PrimaryPart.GetLeft().GetBitLength();
            return (r);
        }

        /// <summary>
        /// Each field is padded or truncated to the width that GetKeyFlags gives for keyKind. For
        /// example, a width of 32 yields 1 + 32 + 32 = 65 bytes, with byte 0 set to 4.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second, int keyKind)
        {
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.WriteByte(4);
            buffer.SetBytes(CngSignatureKey.PadOrTruncate(first, CngSignatureKey.GetKeyFlags(keyKind)));
            buffer.SetBytes(CngSignatureKey.PadOrTruncate(second, CngSignatureKey.GetKeyFlags(keyKind)));
            return buffer.ToArray();
        }

        /// <summary>
        /// This is the inverse of Combine. For example, with a size of 32 the stripped input must
        /// be exactly 65 bytes and start with 4. Bytes 1 to 32 become the left number and bytes 33
        /// to 64 the right one. A null input returns null, and a negative size throws.
        /// </summary>
        public static ConnectionPair2 ParsePair(byte[] data, string keyName)
        {
            if (data == null)
                return null;
            data = CryptoHelper.StripLeadingZero(data);
            int size = CngSignatureKey.GetKeyFlags(CngSignatureKey.ParseKeyKind(keyName));
            if (size < 0)
                throw new ProtocolException(280, StringResolver.DecodeString(3L, null, 994093361, 1));
            if (data[0] != 4 || data.Length != 2 * size + 1)
                throw new ProtocolException(280, StringResolver.DecodeString(0L, null, 994093377, 0));
            return new ConnectionPair2(
                new BigNumber4(1, ByteConverter.SliceBytes(data, 1, size)),
                new BigNumber4(1, ByteConverter.SliceBytes(data, size + 1, size)));
        }

        /// <summary>
        /// Throws when the entry found for keyName is not a CryptoContext. Its fields are then
        /// placed into a RouteKey and a pair in the same order that ComputeDifference reads them
        /// back.
        /// </summary>
        protected internal static RequestContext ParseRecord(string keyName)
        {
            CryptoContext context = CngSignatureKey.GetKeyForIndex(CngSignatureKey.ParseKeyKind(keyName)) as CryptoContext;
            if (context == null)
                throw new ProtocolException(280, MelmeTro.core.ConnectionOption.DecodeString(4, 1116050998, 1));
            RouteKey routeKey = new RouteKey(
                new EndpointWrapper(new BigNumber4(1, context.Data)),
                new BigNumber4(1, context.Prefix),
                new BigNumber4(1, context.Suffix),
                context.Padding);
            return new RequestContext(
                routeKey,
                new ConnectionPair2(new BigNumber4(1, context.Salt), new BigNumber4(1, context.Nonce)),
                new BigNumber4(1, context.Tag),
                1);
        }

        /// <summary>
        /// Checks the name against three fixed names, ignoring case, and returns the mapped name
        /// for the first match. Unmatched or null names return null.
        /// </summary>
        public static string ResolveAlias(string name)
        {
            if (name == null)
                return null;
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, MelmeTro.Formatters.toitalic.DecodeString(991516683, 'Ï', 7)))
                return nsoftware.IPWorks.ECertMgr.DecodeString(5, 8, 675225967);
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, DaemonDataSourceFactory.ResolveName('C', 6, 1485169470, typeof(MelmeTro.core.CertificateGeneratorForm))))
                return MelmeTro.core.ConnectionOption.DecodeString(1, 1116045398, 6);
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, ReturnValueCommand.DecodeTableEntry(1079440360, 23, 0, 1L)))
                return MelmeTro.Formatters.toitalic.DecodeString(991511045, '_', 5);
            return null;
        }

        /// <summary>
        /// Uses its own three-entry table with the same rules as ResolveAlias: case-insensitive,
        /// first match wins, otherwise null.
        /// </summary>
        public static string ResolveDisplayName(string name)
        {
            if (name == null)
                return null;
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, nsoftware.IPWorks.ECertMgr.DecodeString(15, 5, 675225954)))
                return MelmeTro.Formatters.toitalic.DecodeString(991516676, '\u0098', 8);
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, MelmeTro.core.ConnectionOption.DecodeString(15, 1116045398, 6)))
                return DaemonDataSourceFactory.ResolveName('\u001E', 3, 1485169467, typeof(SerializeTask));
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, MelmeTro.Formatters.toitalic.DecodeString(991511047, '7', 7)))
                return ReturnValueCommand.DecodeTableEntry(1079440367, 1, 7, 4L);
            return null;
        }

        /// <summary>
        /// A null context returns -1. Otherwise each component is taken back out in the field order
        /// that ParseRecord used. The cast requires the channel handle to be an EndpointWrapper, as
        /// ParseRecord creates it.
        /// </summary>
        public static int ComputeDifference(RequestContext context)
        {
            if (context == null)
                return -1;
            EndpointWrapper endpoint = (EndpointWrapper)context.GetSource().GetChannelHandle();
            CryptoContext keys = new CryptoContext(
                ExtractBytes(endpoint.GetEndpoint()),
                ExtractBytes(context.GetSource().GetSourceEndpoint()),
                ExtractBytes(context.GetSource().GetTargetEndpoint()),
                ExtractBytes(context.GetPair().GetLeft()),
                ExtractBytes(context.GetPair().GetRight()),
                ExtractBytes(context.GetTarget()),
                context.GetSource().GetPayloadCopy(),
                ResponseParser.DecodeStringAlternate(1, 333513043, 'f'));
            return CngSignatureKey.CompareKeys(keys);
        }

        /// <summary>
        /// Passes null through, so components that are absent reach CryptoContext as null.
        /// </summary>
        protected internal static byte[] ExtractBytes(BigNumber4 number)
        {
            if (number == null)
                return null;
            return number.ToByteArray();
        }

        /// <summary>
        /// The resolver is registered once, before the type is first used.
        /// </summary>
        static CertificateHandler()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
	}
}
