/*
 * Converts text into hash objects and canonical strings, for the partial ConfigTables class.
 * ResolveHashAlgorithm and ResolveHashAlgorithmFallback each compare a name against a chain of
 * strings produced at run time by helper calls, and return a new HashAlgorithm subclass instance
 * for the first match. NameFromIndex turns 0, 1 or 2 into a string. NormalizeValue scans an
 * upper-cased copy of its input for known fragments and returns a fixed replacement. The helpers
 * throw CryptographicException for any input they do not recognise, except NormalizeValue.
 */
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed partial class ConfigTables
    {
        /// <summary>
        /// Tests the conditions top to bottom and takes the first one that matches, so the order of
        /// the branches decides which type a name maps to. A new instance is built on every call,
        /// and the caller owns it.
        /// </summary>
        private static HashAlgorithm ResolveHashAlgorithm(string a)
        {
            object algorithm;
            if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxSectorSize), 7, 1094134450), 'ɮ', 'Ȁ'))
            {
                algorithm = new Sha256();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.JsonNode), 1, 1094134367), 'Ț', 'ɴ'))
            {
                algorithm = new Md5Hasher2();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(EventForwarder2), 0, 1094134343), 'ǋ', 'ƥ')
                || SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079439731, 24, 8, 4L), 'ͽ', '\u0313'))
            {
                algorithm = new Sha1Hasher2();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079439726, 24, 5, 7L), 'Ɓ', 'ǯ'))
            {
                algorithm = new Sha256();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedConnectionWriter), 1, 1094134377), '\u0354', '\u033A'))
            {
                algorithm = new Sha384Hasher();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.Formatters.toitalic.Ⴃ(991517249, 'ù', 2), 'Õ', '»'))
            {
                algorithm = new Sha512Hasher();
            }
            else if (a.Equals(StringResolver.DecodeString(14L, null, 994137854, 8)))
            {
                algorithm = new Sha224();
            }
            else
            {
                // A name that matches no branch ends here. No default algorithm is chosen.
                throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991512118, 'Û', 7));
            }
            return (HashAlgorithm)algorithm;
        }

        /// <summary>
        /// Has the same first-match structure as ResolveHashAlgorithm, but with its own comparison
        /// strings and a different set of types. Md5Hasher2 is not among them, and Sha1Hasher2 is
        /// reached through a single name here.
        /// </summary>
        private static HashAlgorithm ResolveHashAlgorithmFallback(string a)
        {
            object algorithm;
            if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(8, 333547729, '«'), 'ɯ', 'ȁ'))
            {
                algorithm = new Sha1Hasher2();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675233664), 'ή', 'π'))
            {
                algorithm = new Sha256();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, DaemonDataSourceFactory.ResolveName('Ã', 5, 1485169012, typeof(execmodel.CorrelationMap)), '˂', 'ʬ'))
            {
                algorithm = new Sha384Hasher();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'S', 278923255), 'ƨ', 'ǆ'))
            {
                algorithm = new Sha512Hasher();
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 8, 675233718), 'Ä', 'ª'))
            {
                algorithm = new Sha224();
            }
            else
            {
                // Unrecognised names throw, as in ResolveHashAlgorithm. The message comes from a
                // separately decoded string.
                throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991512119, 's', 6));
            }
            return (HashAlgorithm)algorithm;
        }

        /// <summary>
        /// Only indexes 0 to 2 are valid. Any other value, including a negative one, throws
        /// CryptographicException instead of returning null.
        /// </summary>
        private static string NameFromIndex(int a)
        {
            switch (a)
            {
                case 0:
                    // In this case a is known to be 0, so passing a is the same as passing the
                    // literal 0.
                    return nsoftware.IPWorks.ECertMgr.Ⴍ(a, 3, 675233671);
                case 1:
                    return DaemonDataSourceFactory.ResolveName('\u0011', 6, 1485169015, typeof(KeyMaterial3));
                case 2:
                    return MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u000F', 278923248);
                default:
                    throw new CryptographicException(ResponseParser.DecodeStringAlternate(4, 333547721, '`'));
            }
        }

        /// <summary>
        /// Never throws for unmatched text. A value with no known fragment comes back exactly as it
        /// was passed in.
        /// </summary>
        public static string NormalizeValue(string a)
        {
            // A null input, or one for which ParseOrLength gives zero or less, is returned
            // unchanged, so a null input comes back as null.
            if (a == null || execmodel.ExistsExecutor.ParseOrLength<string>(a, 'Ǳ', 'ǅ') <= 0)
            {
                return a;
            }
            // Matching runs on text, the copy made by ToUpperText, so the fragments are compared
            // against that form. The original a keeps its casing and is the value returned at the
            // end.
            string text = MelmeTro.core.InfoConsts.ToUpperText<string>(a, 383, 'ņ');
            // Each test is a substring search, not a full comparison. An input containing two
            // known fragments is resolved by whichever test comes first.
            if (IndexEncoder.IndexOfSequence<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedReadStream2), 0, 1094129456), 824, 807) >= 0)
            {
                return TDS.Core.TDS_Token.DecodeCachedString(typeof(DateFormula), 3, 1094134454);
            }
            if (IndexEncoder.IndexOfSequence<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079458859, 16, 6, 12L), 268, 275) >= 0)
            {
                return TDS.Core.TDS_Token.DecodeCachedString(typeof(IColumnExpressionMapper), 1, 1094134367);
            }
            if (IndexEncoder.IndexOfSequence<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079448485, 6, 6, 3L), 888, 871) >= 0
                || IndexEncoder.IndexOfSequence<string, string>(text, DaemonDataSourceFactory.ResolveName('6', 7, 1485131025, typeof(MelmeTro.core.j2cs.JavaVectorEnumeration)), 167, 184) >= 0)
            {
                return TDS.Core.TDS_Token.DecodeCachedString(typeof(ItemBase), 2, 1094134341);
            }
            if (IndexEncoder.IndexOfSequence<string, string>(text, ResponseParser.DecodeStringAlternate(8, 333546381, 'o'), 172, 179) >= 0
                || IndexEncoder.IndexOfSequence<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079458891, 4, 3, 0L), 762, 741) >= 0)
            {
                return ReturnValueCommand.DecodeTableEntry(1079439723, 26, 0, 6L);
            }
            if (IndexEncoder.IndexOfSequence<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675225979), 481, 510) >= 0
                || IndexEncoder.IndexOfSequence<string, string>(text, ResponseParser.DecodeStringAlternate(4, 333519601, '\u001B'), 799, 768) >= 0)
            {
                return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaStack<>), 6, 1094134382);
            }
            if (IndexEncoder.IndexOfSequence<string, string>(text, MelmeTro.Formatters.toitalic.Ⴃ(991511230, '\u0016', 4), 676, 699) >= 0
                || IndexEncoder.IndexOfSequence<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 6, 675263087), 495, 496) >= 0)
            {
                return MelmeTro.Formatters.toitalic.Ⴃ(991517252, 'U', 7);
            }
            // These two checks call string.IndexOf(string) directly. That method uses the current
            // culture, unlike the IndexOfSequence helper used above.
            if (text.IndexOf(DaemonDataSourceFactory.ResolveName('X', 1, 1485170895, typeof(TaggedRange))) >= 0
                || text.IndexOf(MelmeTro.core.ConnectionOption.DecodeString(5, 1116051204, 1)) >= 0)
            {
                return StringResolver.DecodeString(11L, null, 994137843, 5);
            }
            // Returns the original a, not the upper-cased text, when no fragment is found.
            return a;
        }
    }
}
