/*
 * Renders items as an XML-style feed. FeedStart and FeedEnd return the fixed opening and closing
 * `instances` tags, and take nothing from their arguments. Between them, FormatItem turns one item
 * into an `instance` element: its attribute names are sorted, and each value is XML-escaped before
 * it is appended. The static constructor calls QueryNormalizer2.RegisterResourceResolver once,
 * before any member of the class runs.
 */
using System;
using MelmeTro;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class FeedFormatter : MIRORELFeedFormatter
    {
        public String FeedEnd()
        {
            object end = "</instances>";
            return ((string)end) as string;
        }

        public String FeedStart(MelmeTro.MIRORELItem item, string[] parameters)
        {
            String start = "<instances>";
            return ((string)start) as string;
        }

        public String FormatItem(MelmeTro.MIRORELItem item)
        {
            string[] names = item.ListAttrs();
            // Sorting fixes the attribute order of the output, whatever order ListAttrs returns
            // the names in.
            Array.Sort<string>(names);
            String result = "<instance ";
            for (int index = 0; index < names.Length; index++)
            {
                // The cast throws InvalidCastException if an attribute value is not a string. A
                // null value passes the cast, and string.Concat writes it as empty.
                String value = (String)item.GetAttr(QueryPreparationStatement.ConcatenateValues<string, string>(names[index], StringResolver.DecodeString(13L, null, 994165618, 7), 738, 756));
                result = string.Concat(new string[]
                {
                    result,
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock20), 8, 1094182761),
                    names[index],
                    ResponseParser.DecodeStringFromTable(6, 851948220, '\u00E1'),
                    System.Security.SecurityElement.Escape(value),
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(MembershipFormula), 0, 1094182686)
                });
            }
            // Closes the element after the last attribute, so an item with no attributes still
            // produces a complete element.
            result = QueryPreparationStatement.ConcatenateValues<string, string>(result, MIMEPart.DecodeString(null, 0, '\u0093', 278984644), 487, 497);
            return result;
        }

        public String Info()
        {
            string info = "Standard 'XML' formatter.";
            return ((string)info) as string;
        }

        static FeedFormatter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Parses only when key1 XOR key2 equals 8, for example key1 = 0 and key2 = (char)8;
        /// otherwise it returns false and leaves result unchanged. The cast throws if text is not
        /// actually a string.
        /// </summary>
        internal static bool TryParseNumber<T0>(T0 text, ref double result, short key1, char key2) where T0 : class
        {
            if (((key1 ^ key2) - 8) != 0)
            {
                return false;
            }
            return double.TryParse((string)(object)text, out result);
        }
    }
}
