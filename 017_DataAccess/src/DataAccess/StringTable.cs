/*
 * Holds three read-only strings that the static constructor sets once, before the class is first
 * used, by calling outside helpers after registering a resource resolver.
 */
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS.Core;
using EvdeFen.Sql;

namespace DataAccess {
    internal sealed class StringTable
    {
        public static readonly string MimeValue;

        public static readonly string ItalicMarker;

        public static readonly string UpsertToken;

        static StringTable()
        {
            // Runs before the three assignments below, so the resolver is registered before any of
            // these helpers is called.
            QueryNormalizer2.RegisterResourceResolver();
            MimeValue = MIMEPart.Ⴃ(null, 3, '\u009b', 278939649);
            ItalicMarker = toitalic.Ⴃ(991551605, 'Q', 2);
            UpsertToken = TDS_Token.DecodeCachedString(typeof(SqlUpsertStatement), 7, 1094169710);
        }
    }
}
