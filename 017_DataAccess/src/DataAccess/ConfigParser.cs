/*
 * Static string helpers for comparing values without regard to case, splitting a name at its first
 * uppercase letter, rewriting a separator-split name, keeping a Schema list on a
 * ConnectionSettings3, and prefixing chosen characters with an escape character. Most of the work
 * goes through external helpers and decoded string constants. DelimiterCode and BufferSize are the
 * shared state: SubstringFromStart and SubstringFromEnd pass them to NormalizeSegment, which
 * compares its mode argument against them to choose how to rebuild the name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;


namespace DataAccess {
    sealed partial class ConfigParser {

        internal static int StateOne;

        internal static int StateTwo;

        internal static int ChunkSize;

        internal static int Depth;

        /// <summary>
        /// The mode value that SubstringFromStart passes; NormalizeSegment's matching branch joins
        /// the pieces through ConcatOrReplace.
        /// </summary>
        internal static int DelimiterCode;

        /// <summary>
        /// The mode value that SubstringFromEnd passes; NormalizeSegment's matching branch
        /// lowercases both pieces and joins them with a decoded separator.
        /// </summary>
        internal static int BufferSize;

        public static bool IsEnabled = false;

        internal static MelmeTro.core.j2cs.JavaHashtable ResourceTable;

        internal static MelmeTro.core.j2cs.JavaVector ItemList;

        private static Regex PathPattern;

        private static Regex NamePattern;

        private static bool IsInitialized = false;

        
		/// <summary>
		/// Null always counts as missing; otherwise the input counts as missing when the helper's
		/// result is zero or negative.
		/// </summary>
		public static bool IsMissingValue(String a) {
            bool b;
            if (a == null) {
                b = true;
            } else {
                b = execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ϓ', 'ϧ') <= 0;
            }
            return b;
        }

        
		/// <summary>
		/// A null first argument is equal only to a null second argument, so the helper is never
		/// called with a null first argument.
		/// </summary>
		public static bool EqualsIgnoreCase(String a, String b) {
            bool c;
            if (a == null) {
                c = b == null;
            } else {
                c = MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(a, b);
            }
            return c;
        }
		public static bool EqualsInvariantIgnoreCase(String a, String b) {
            return MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(a, b);
        }
		public static String ToLowerInvariant(String a) {
            var b = MelmeTro.core.Utilities.ToLowerCaseInvariant(a);
            return b as string;
        }
		public static String SubstringFromStart(String a) {
            return NormalizeSegment(a, DelimiterCode);
        }
		public static String SubstringFromEnd(String a) {
            return NormalizeSegment(a, BufferSize);
        }
		/// <summary>
		/// Returns null unless the input has no '.' match, does not start with an ASCII uppercase
		/// letter (codes 65 to 90), and has an uppercase letter after position 0. The mode argument
		/// b must equal DelimiterCode or BufferSize; any other value also gives null.
		/// </summary>
		internal static String NormalizeSegment(String a, int b) {
            int c;
            char[] d;
            int e;
            char f;
            IComparable<string> h;
            if (a == null || execmodel.ExistsExecutor.ParseOrLength<string>(a, 'Υ', 'Α') == 0) {
                h = null;
            } else {
                c = MelmeTro.Formatters.lessthan.FindLastCharIndex<string>(a, '.', 500, 503);
                d = (char[])prirolor.RedShiftDataAccess.ToCharArray<string>(a, 44, 68);
                // A dotted name, or one already starting with a capital letter, is left unsplit.
                if (c != -1 || (d[0] >= 65 && d[0] <= 90)) {
                    h = null;
                } else {
                    e = -1;
                    for (int g = 0; g < d.Length; g++) {
                        f = d[g];
                        if (f >= 65 && f <= 90) {
                            e = g;
                            break;
                        }
                    }
                    // -1 means there is no capital letter, and 0 cannot happen here because of the
                    // earlier check; either way there is no prefix to split off.
                    if (e == -1 || e == 0) {
                        h = null;
                    } else if (b == DelimiterCode) {
                        h = ConditionNormalizer2.ConcatOrReplace<string, string, string>(new String(d, 0, e), StringResolver.DecodeString(14L, null, 994165385, 3), MelmeTro.core.j2cs.Converter.GetSubstring(a, e), 'ɏ', 549);
                    } else if (b == BufferSize) {
                        // For "getValue", e is 3, so the result is "get", then the separator, then
                        // "value".
                        h = ToLowerInvariant(new String(d, 0, e)) + ResponseParser.DecodeStringFromTable(8, 851956702, '\u000E') + ToLowerInvariant(MelmeTro.core.j2cs.Converter.GetSubstring(a, e));
                    } else {
                        h = null;
                    }
                }
            }
            return h as string;
        }
        
		/// <summary>
		/// Returns a unchanged unless one of the rewrites below applies. With more than one part,
		/// the part before the last is cut at a decoded marker. If that piece has at least two
		/// characters and starts with an uppercase letter, it is lowercased and joined with the
		/// last part.
		/// </summary>
		public static String GetLastSegmentLower(String a, int b) {
            int g;
            Array i;
            int j;
            bool k;
            IEnumerable c;
            Array d;
            object e;
            c = a;
            d = MelmeTro.core.j2cs.Converter.Split(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ISshclientEvents), 4, 1094158634));
            if (((string[])d).Length > 1) {
                g = IndexEncoder.IndexOfSequence<string, string>(((string[])d)[((string[])d).Length - 2], MelmeTro.Formatters.toitalic.Ⴃ(991531179, 'Î', 3), 501, 490);
                if (g != -1) {
                    i = prirolor.RedShiftDataAccess.ToCharArray<string>(QueryFormatter.ExtractSegment<string>(((string[])d)[((string[])d).Length - 2], 0, g, 432, 393), 991, 951);
                    if (((char[])i).Length > 1) {
                        if (((char[])i)[0] >= 65) {
                            k = ((char[])i)[0] > 90;
                        } else {
                            k = true;
                        }
                        if (!k) {
                            ((char[])i)[0] = (char)(((char[])i)[0] + 32);
                            c = QueryPreparationStatement.ConcatenateValues<string, string>(new String((char[])i), ((string[])d)[((string[])d).Length - 1], 579, 597);
                        }
                    }
                }
            }
            // Only modes 2, 3 and 4 strip the text up to a further decoded marker and lowercase
            // the remainder.
            if (b == 2 || b == 3 || b == 4) {
                if ((j = IndexEncoder.IndexOfSequence<string, string>(c as string, MelmeTro.Formatters.toitalic.Ⴃ(991531176, '\u0084', 6), 242, 237)) != -1) {
                    c = MelmeTro.core.j2cs.Converter.GetSubstring((string)c, j + MelmeTro.Formatters.toitalic.Ⴃ(991531177, 't', 7).Length).ToLower();
                }
            }
            e = c as string;
            return (String)e;
        }
		public static String GetOperationName(MelmeTro.MIRORELOperation a) {
            object b = DateTimeStringConverter.GetMemberName<MemberInfo>(TypeRouter.ResolveType<object>(a, 269, 305), 359, 290);
            return (String)b;
        }
        /// <summary>
        /// Does nothing if either argument is null. A null Schema is set to a decoded constant;
        /// otherwise a is joined to the existing Schema.
        /// </summary>
        public static void AppendToValue(string a, ConnectionSettings3 b) {

            if (a != null && b != null) {
                if (b.Schema == null) {

                    b.Schema = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0014');
                }
                else {
                    b.Schema = ConditionNormalizer2.ConcatOrReplace<string, string, string>(b.Schema, ResponseParser.DecodeStringAlternate(0, 333518433, 'B'), a, '3', 89);
                }
            }
        }
        /// <summary>
        /// Returns false for a null value, null settings or a null Schema; otherwise both strings
        /// go through the same helper and the method reports whether the value occurs in the
        /// Schema.
        /// </summary>
        internal static bool ContainsValue(string a, ConnectionSettings3 b) {
            if (a == null) {
                return false;
            }
            if (b != null) {
                if (b.Schema == null) {

                    return false;
                }
                object text = StringConverter2.ToLowerOrFullPath<string>(b.Schema, 'Ɲ', 'Ƈ');

                if (IndexEncoder.IndexOfSequence<string, string>(text as string, StringConverter2.ToLowerOrFullPath<string>(a, 'ò', 'è'), 244, 235) == -1) {
                    return false;
                }
                return true;
            }
            return false;
        }
             
		/// <summary>
		/// a must be non-null because its Length is read. The output starts from a decoded string
		/// seeded with c.
		/// </summary>
		internal static String ReplaceDelimited(String a, char[] b, char c) {

            IEnumerable d;
            int e;
            int g;
            char f;
            d = ResponseParser.DecodeStringAlternate(7, 333513045, c);
            for (e = 0; e < a.Length; e++) {
                f = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, e, 'ċ', 357);
                // Each occurrence of c, or of any character in b, gets c written before it. With c
                // '\\' and b {','}, the input "a,b" becomes "a\\,b" after the starting text.
                if (f == c) {
                    d = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(d, c, 'ɏ', 541);
                } else {
                    for (g = 0; g < b.Length; g++) {
                        if (f == b[g]) {
                            d = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(d, c, 'Ů', 316);
                            break;
                        }
                    }
                }
                d = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(d, f, 'ğ', 333);
            }
            return d as string;
        }
    }
}
