/*
 * Holds the URL and query-string helpers of QueryBuilder. The static constructor fills fixed
 * numeric settings, three default arguments and the default connection options. ParseQuery splits
 * a query string into a key/value table, and Lookup reads the shared context properties by a
 * normalized name, with LookupOrDefault adding a fallback. SetUrl and GetUrl store and return
 * BasePath. AddEntries maps several split keys to one tree node in a lazily created cache, and
 * IsValidName screens names by length and forbidden substrings.
 */
using System;
using System.Collections;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{

    internal sealed partial class QueryBuilder : CommandBase2
    {
        static QueryBuilder()
        {
            QueryNormalizer2.RegisterResourceResolver();
            ElementDepth = 0;
            BufferSize = 1;
            AttributeCount = 1;
            FourthCode = 3;
            BatchSize = 2;
            // Exactly three default arguments are set, in this fixed order.
            string[] arguments = new string[3];
            arguments[0] = MelmeTro.core.MIMEPart.Ⴃ(null, 1, '7', 278981622);
            arguments[1] = MelmeTro.Formatters.toitalic.Ⴃ(991536487, 'I', 6);
            arguments[2] = MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'É', 278981737);
            DefaultArguments = arguments;
            // The options get four fixed strings and an empty string array.
            DefaultOptions = new ConnectionOptions(MelmeTro.Formatters.toitalic.Ⴃ(991536329, '¿', 2), MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'â', 278981780), MelmeTro.Formatters.toitalic.Ⴃ(991536325, '\u0099', 3), MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ç', 278981867), new string[0]);
        }

        private JavaHashtable<string, string> ParseQuery(string query)
        {
            // A missing query yields null, not an empty table, so callers must check for null.
            if (ConfigParser.IsMissingValue(query))
            {
                return null;
            }
            JavaHashtable<string, string> result = new JavaHashtable<string, string>();
            string[] parts = MelmeTro.core.j2cs.Converter.Split(query, ReturnValueCommand.DecodeTableEntry(1079453881, 7, 8, 5L)) as string[];
            for (int index = 0; index < parts.Length; index++)
            {
                string part = parts[index];
                // Empty pieces, such as those from repeated separators, are skipped.
                if (ConfigParser.IsMissingValue(part))
                {
                    continue;
                }
                // These defaults remain when a part has a key but nothing after the '='.
                string key = ResponseParser.DecodeStringAlternate(8, 333513050, 'U');
                string value = ResponseParser.DecodeStringAlternate(6, 333513044, '$');
                int separator = Sha256Variant.IndexOfChar<string>(part, '=', 821, 835);
                // A part without '=' is dropped entirely rather than stored with a default value.
                if (separator <= -1)
                {
                    continue;
                }
                key = EvdeFen.Functions.UPPER.TrimText<string>(MelmeTro.core.j2cs.Converter.GetSubstring(part, 0, separator), 368, 304);
                // The value is replaced only when ParseOrLength of the part is greater than
                // separator + 1, so a part that ends at '=' keeps the default value.
                if (separator + 1 < execmodel.ExistsExecutor.ParseOrLength<string>(part, 'Ͱ', '\u0344'))
                {
                    value = EvdeFen.Functions.UPPER.TrimText<string>(MelmeTro.core.j2cs.Converter.GetSubstring(part, separator + 1), 855, 791);
                }
                // Keys go through ToLowerOrFullPath, the same call Lookup applies to names.
                result.Put(StringConverter2.ToLowerOrFullPath<string>(key, 'õ', 'ï'), value);
            }
            return result;
        }

        public string Lookup(string name)
        {
            // Null is returned when there are no properties, when the name is missing, or when the
            // normalized key is absent; the same normalization is applied before the Get below.
            if (context.properties == null || ConfigParser.IsMissingValue(name) || !ShellChannel.ContainsKeyOf<Hashtable, object>(context.properties, StringConverter2.ToLowerOrFullPath<string>(name, 'ɍ', 'ɗ'), 993, 1011))
            {
                return null;
            }
            // The stored value is cast to string, so a non-string value here throws
            // InvalidCastException.
            return (string)context.properties.Get(StringConverter2.ToLowerOrFullPath<string>(name, 'ν', 'Χ'));
        }

        public string LookupOrDefault(string name, string defaultValue)
        {
            string value = Lookup(name);
            if (value == null)
            {
                return defaultValue;
            }
            return value;
        }

        public void SetUrl(string url)
        {
            // A null URL, or one equal to this fixed string, leaves BasePath unchanged.
            if (url == null || SmpSessionTable.KeysEqual<string, string>(url, ResponseParser.DecodeStringAlternate(1, 333513043, 'Á'), 'ŭ', 'ă'))
            {
                return;
            }
            BasePath = url;
        }

        public void AddEntries(string keys, TreeNode node)
        {
            if (MelmeTro.core.Utilities.IsNullOrEmpty(keys) || node == null)
            {
                return;
            }
            // Several keys can be given in one string and all of them map to the same node.
            string[] names = (string[])MelmeTro.core.Utilities.SplitString(keys, true, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 7, 675265677));
            if (names.Length <= 0)
            {
                return;
            }
            // The cache is created on the first call that has usable keys.
            if (cache == null)
            {
                cache = new JavaHashtable<string, TreeNode>();
            }
            for (int index = 0; index < names.Length; index++)
            {
                string key = (string)MelmeTro.core.Utilities.ToLowerCaseInvariant(names[index]);
                // The first node registered for a key wins; later calls never replace it.
                if (!ShellChannel.ContainsKeyOf<Hashtable, object>(cache, key, 413, 399))
                {
                    cache.Put(key, node);
                }
            }
        }

        public string GetUrl()
        {
            return BasePath;
        }

        public string GetPageName()
        {
            return ItemName;
        }

        private static bool IsValidName(string name)
        {
            // Null or short names, with ParseOrLength below 7, are accepted without any content
            // check.
            if (name == null || execmodel.ExistsExecutor.ParseOrLength<string>(name, 'Ȯ', 'Ț') < 7)
            {
                return true;
            }
            name = ConfigParser.ToLowerInvariant(name);
            // Longer names are lower-cased and valid only if they contain neither fixed substring.
            return !EvdeFen.Functions.ACOS.Contains<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.GreaterThanGreaterThan), 7, 1094126764), '˥', 657)
                && !EvdeFen.Functions.ACOS.Contains<string, string>(name, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 5, 675267191), '͘', 812);
        }
    }

}
