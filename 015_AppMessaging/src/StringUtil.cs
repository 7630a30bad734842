using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Messaging
{
    /// <summary>
    /// String, number, path and file helpers of the provider. Comparisons that ignore case are
    /// ordinal and null-safe: two nulls are equal, a null never equals a string.
    /// </summary>
    internal static partial class StringUtil
    {
        public static readonly string NewLine = "\r\n";

        public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        /// <summary>The quote put around an expression in error messages.</summary>
        public static readonly string ExpressionQuote = "'";

        private static readonly Random random = new Random();

        // ---- empty checks and defaults ----

        public static bool IsNullOrEmpty(string value)
        {
            return value == null || value.Length == 0;
        }

        public static bool IsEmpty(string value)
        {
            return IsNullOrEmpty(value);
        }

        public static string NullToEmpty(string value)
        {
            return value ?? "";
        }

        public static string Coalesce(string value, string defaultValue)
        {
            return value ?? defaultValue;
        }

        public static string DefaultIfEmpty(string value, string defaultValue)
        {
            return IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static string IfEmpty(string value, string defaultValue)
        {
            return DefaultIfEmpty(value, defaultValue);
        }

        public static string ValueOrDefault(string value, string defaultValue)
        {
            return DefaultIfEmpty(value, defaultValue);
        }

        // ---- comparisons ----

        public static bool EqualsIgnoreCase(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        public static bool AreEqual(string first, string second)
        {
            return EqualsIgnoreCase(first, second);
        }

        public static bool MatchesIgnoreCase(string first, string second)
        {
            return EqualsIgnoreCase(first, second);
        }

        public static bool MatchesKey(string key, string name)
        {
            return EqualsIgnoreCase(key, name);
        }

        /// <summary>Compares the rest of two strings, each from its own offset.</summary>
        public static bool EqualsIgnoreCaseAt(string first, int firstOffset, string second, int secondOffset)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            int length = first.Length - firstOffset;
            if (length != second.Length - secondOffset)
            {
                return false;
            }
            return string.Compare(first, firstOffset, second, secondOffset, length, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool StartsWith(string text, string prefix, bool ignoreCase)
        {
            if (text == null || prefix == null)
            {
                return false;
            }
            return text.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        public static bool EndsWith(string text, string suffix, bool ignoreCase)
        {
            if (text == null || suffix == null)
            {
                return false;
            }
            return text.EndsWith(suffix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        public static bool Contains(string text, string part, bool ignoreCase)
        {
            if (text == null || part == null)
            {
                return false;
            }
            return text.IndexOf(part, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
        }

        /// <summary>Whether the text matches the SQL LIKE pattern (% any run, _ one character).</summary>
        public static bool Matches(string text, string pattern, bool ignoreCase)
        {
            if (text == null || pattern == null)
            {
                return false;
            }
            return ignoreCase ? WildcardMatcher.MatchIgnoreCase(text, LikeToWildcard(pattern)) : WildcardMatcher.Match(text, LikeToWildcard(pattern));
        }

        /// <summary>Index of the value in the array, ignoring case; -1 when it is not there.</summary>
        public static int IndexOfIgnoreCase(string[] values, string value)
        {
            if (values == null)
            {
                return -1;
            }
            for (int index = 0; index < values.Length; index++)
            {
                if (EqualsIgnoreCase(values[index], value))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>Whether the value is one of the list, ignoring case.</summary>
        public static bool ContainsIgnoreCase(string value, string[] values)
        {
            return IndexOfIgnoreCase(values, value) > -1;
        }

        public static string[] Sort(string[] values)
        {
            string[] sorted = (string[])values.Clone();
            Array.Sort(sorted, StringComparer.Ordinal);
            return sorted;
        }

        public static List<string> ToList(string[] values)
        {
            return new List<string>(values);
        }

        // ---- case and names ----

        public static string ToLower(string value)
        {
            return value == null ? null : value.ToLowerInvariant();
        }

        public static string ToLowerCase(string value)
        {
            return ToLower(value);
        }

        public static string NormalizeKey(string value)
        {
            return ToLower(value);
        }

        public static string NormalizeBaseUrl(string value)
        {
            return ToLower(value);
        }

        public static string ToUpperCase(string value)
        {
            return value == null ? null : value.ToUpperInvariant();
        }

        public static string Normalize(string value)
        {
            return value == null ? null : value.Trim().ToUpperInvariant();
        }

        /// <summary>A type name as the operation registries key it: trimmed and upper case.</summary>
        public static string NormalizeName(string value)
        {
            return value == null ? null : value.Trim().ToUpperInvariant();
        }

        /// <summary>A url read from a reply, with its XML entities decoded.</summary>
        public static string NormalizeUrl(string value)
        {
            return XmlDecode(value);
        }

        /// <summary>Property names are kept lower case and trimmed.</summary>
        public static string NormalizePropertyName(string name)
        {
            return name == null ? null : name.Trim().ToLowerInvariant();
        }

        /// <summary>The key a connection property is stored under: lower case, without spaces.</summary>
        public static string ToKey(string name)
        {
            return name == null ? null : name.Replace(" ", "").ToLowerInvariant();
        }

        public static string ToParamName(string name)
        {
            return ToKey(name);
        }

        /// <summary>Drops enclosing quotes or brackets; with lastPart, keeps only the part after the last dot.</summary>
        public static string NormalizeColumnName(string name, bool lastPart)
        {
            if (name == null)
            {
                return null;
            }
            if (lastPart)
            {
                int dot = LastDotOutsideBrackets(name);
                if (dot >= 0)
                {
                    name = name.Substring(dot + 1);
                }
            }
            return Unquote(name.Trim());
        }

        private static int LastDotOutsideBrackets(string name)
        {
            bool inside = false;
            for (int index = name.Length - 1; index >= 0; index--)
            {
                char c = name[index];
                if (c == ']' || c == '"' || c == '`')
                {
                    inside = !inside;
                }
                else if (c == '[')
                {
                    inside = false;
                }
                else if (c == '.' && !inside)
                {
                    return index;
                }
            }
            return -1;
        }

        private static string Unquote(string name)
        {
            if (name.Length >= 2)
            {
                char first = name[0];
                char last = name[name.Length - 1];
                if ((first == '[' && last == ']') || (first == '"' && last == '"') || (first == '`' && last == '`'))
                {
                    return name.Substring(1, name.Length - 2);
                }
            }
            return name;
        }

        /// <summary>Doubles the closing bracket, so the name can stand inside [ ].</summary>
        public static string Quote(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>Replaces every character that is not a letter, digit or underscore with an underscore.</summary>
        public static string ToSimpleName(string name)
        {
            if (name == null)
            {
                return null;
            }
            StringBuilder builder = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                builder.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return builder.ToString();
        }

        /// <summary>A name usable as an XML attribute name: invalid characters become underscores.</summary>
        public static string ToColumnName(string name)
        {
            if (IsNullOrEmpty(name))
            {
                return name;
            }
            StringBuilder builder = new StringBuilder(name.Length);
            for (int index = 0; index < name.Length; index++)
            {
                char c = name[index];
                bool valid = index == 0 ? System.Xml.XmlConvert.IsStartNCNameChar(c) || c == ':' : System.Xml.XmlConvert.IsNCNameChar(c) || c == ':';
                builder.Append(valid ? c : '_');
            }
            return builder.ToString();
        }

        /// <summary>Encodes characters not allowed in an XML name as _xHHHH_.</summary>
        public static string EncodeXmlName(string name)
        {
            return IsNullOrEmpty(name) ? name : System.Xml.XmlConvert.EncodeName(name);
        }

        /// <summary>Reverses EncodeXmlName; the flag trims the name first.</summary>
        public static string DecodeXmlName(string name, bool trim)
        {
            if (name == null)
            {
                return null;
            }
            return System.Xml.XmlConvert.DecodeName(trim ? name.Trim() : name);
        }

        public static string EncodeName(string name)
        {
            return XmlEncode(name);
        }

        /// <summary>The name of a formatter or function: its class name without suffix and trailing digits.</summary>
        private static string BaseName(object owner)
        {
            string name = owner.GetType().Name;
            name = name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            foreach (string suffix in new string[] { "Formatter", "Attribute", "Function" })
            {
                if (name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return name.Substring(0, name.Length - suffix.Length);
                }
            }
            return name;
        }

        public static string GetName(object owner)
        {
            return BaseName(owner).ToLowerInvariant();
        }

        public static string GetFormatterName(object owner)
        {
            return BaseName(owner).ToLowerInvariant();
        }

        public static string GetUpperName(object owner)
        {
            return BaseName(owner).ToUpperInvariant();
        }

        // ---- trimming and replacing ----

        public static string Trim(string value)
        {
            return value == null ? null : value.Trim();
        }

        public static string TrimStart(string value)
        {
            return value == null ? null : value.TrimStart();
        }

        public static string TrimEnd(string value)
        {
            return value == null ? null : value.TrimEnd();
        }

        public static string TrimToEmpty(string value)
        {
            return value == null ? "" : value.Trim();
        }

        public static string Replace(string text, string oldValue, string newValue)
        {
            if (IsNullOrEmpty(text) || IsNullOrEmpty(oldValue))
            {
                return text;
            }
            return text.Replace(oldValue, newValue ?? "");
        }

        public static string ReplaceAll(string text, string oldValue, string newValue)
        {
            return Replace(text, oldValue, newValue);
        }

        public static string RegexReplace(string text, string pattern, string replacement)
        {
            return text == null ? null : Regex.Replace(text, pattern, replacement ?? "");
        }

        public static string StripExtension(string fileName)
        {
            return fileName == null ? null : Path.GetFileNameWithoutExtension(fileName);
        }

        // ---- joining and splitting ----

        public static string Join(string separator, string[] values)
        {
            return Join(separator, values, false);
        }

        /// <summary>Joins the values; skipNull leaves null entries out.</summary>
        public static string Join(string separator, string[] values, bool skipNull)
        {
            if (values == null)
            {
                return "";
            }
            StringBuilder builder = new StringBuilder();
            bool first = true;
            foreach (string value in values)
            {
                if (value == null && skipNull)
                {
                    continue;
                }
                if (!first)
                {
                    builder.Append(separator);
                }
                builder.Append(value);
                first = false;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits at any of the separators. trim trims each part, removeEmpty drops empty parts and
        /// quoted keeps separators inside double quotes (the quotes are removed).
        /// </summary>
        public static string[] SplitAny(string text, bool trim, char[] separators, bool removeEmpty, bool quoted)
        {
            List<string> parts = new List<string>();
            if (text == null)
            {
                return parts.ToArray();
            }
            StringBuilder part = new StringBuilder();
            bool inQuotes = false;
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                if (quoted && c == '"')
                {
                    inQuotes = !inQuotes;
                    continue;
                }
                if (!inQuotes && Array.IndexOf(separators, c) >= 0)
                {
                    AddPart(parts, part.ToString(), trim, removeEmpty);
                    part.Length = 0;
                    continue;
                }
                part.Append(c);
            }
            AddPart(parts, part.ToString(), trim, removeEmpty);
            return parts.ToArray();
        }

        private static void AddPart(List<string> parts, string part, bool trim, bool removeEmpty)
        {
            if (trim)
            {
                part = part.Trim();
            }
            if (removeEmpty && part.Length == 0)
            {
                return;
            }
            parts.Add(part);
        }

        /// <summary>Splits at every occurrence of the separator string.</summary>
        public static string[] Split(string text, bool trim, string separator, bool removeEmpty)
        {
            List<string> parts = new List<string>();
            if (text == null)
            {
                return parts.ToArray();
            }
            if (IsNullOrEmpty(separator))
            {
                AddPart(parts, text, trim, removeEmpty);
                return parts.ToArray();
            }
            foreach (string part in text.Split(new string[] { separator }, StringSplitOptions.None))
            {
                AddPart(parts, part, trim, removeEmpty);
            }
            return parts.ToArray();
        }

        public static string[] Split(string text, bool trim, char separator, bool removeEmpty)
        {
            return SplitAny(text, trim, new char[] { separator }, removeEmpty, false);
        }

        public static string[] Split(string text, char separator)
        {
            return Split(text, false, separator, false);
        }

        public static string[] Split(string text, string separator)
        {
            return Split(text, false, separator, false);
        }

        public static string[] Split(string text, bool trim, string separator)
        {
            return Split(text, trim, separator, false);
        }

        public static string[] Split(string text, bool trim, char separator)
        {
            return Split(text, trim, separator, false);
        }

        public static string[] SplitText(string text, bool trim, string separator)
        {
            return Split(text, trim, separator, false);
        }

        public static string[] SplitTrimmed(string text, bool trim, string separator)
        {
            return Split(text, trim, separator, false);
        }

        public static string[] SplitTrimmed(string text, bool trim, char separator, bool removeEmpty, bool quoted)
        {
            return SplitAny(text, trim, new char[] { separator }, removeEmpty, quoted);
        }

        public static string[] Tokenize(string text, bool trim, char separator, bool removeEmpty, bool quoted)
        {
            return SplitAny(text, trim, new char[] { separator }, removeEmpty, quoted);
        }

        public static string[] SplitAndTrim(string text, char separator)
        {
            return Split(text, true, separator, false);
        }

        /// <summary>
        /// Tokens between separators; empty tokens are dropped, so "/a/b" gives "a", "b".
        /// </summary>
        public static string[] SplitNonEmpty(string text, bool trim, string separator)
        {
            return Split(text, trim, separator, true);
        }

        /// <summary>A comma-separated list.</summary>
        public static string[] SplitCommaList(string text, bool trim)
        {
            return Split(text, trim, ',', false);
        }

        /// <summary>Rejoins a list given with commas or semicolons with the separator.</summary>
        public static string NormalizeList(string value, string separator)
        {
            if (value == null)
            {
                return null;
            }
            return Join(separator, SplitAny(value, true, new char[] { ',', ';' }, true, false), false);
        }

        // ---- formatting ----

        /// <summary>Replaces {0}, {1} ... with the arguments; other braces stay as they are.</summary>
        public static string Format(string format, string[] args)
        {
            if (format == null || args == null)
            {
                return format;
            }
            StringBuilder builder = new StringBuilder(format);
            for (int index = args.Length - 1; index >= 0; index--)
            {
                builder.Replace("{" + index + "}", args[index] ?? "");
            }
            return builder.ToString();
        }

        public static string Format(string format, string arg)
        {
            return Format(format, new string[] { arg });
        }

        public static string IntToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string BoolToString(bool value)
        {
            return value ? "true" : "false";
        }

        public static string FormatDouble(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string ToInvariantString(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateTime(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string FormatDateTime(DateTime value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>Escapes tabs, line breaks and backslashes for tab-separated output.</summary>
        public static string TsvEscape(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        // ---- parsing ----

        public static bool ParseBool(string value, bool defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            value = value.Trim();
            if (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("on", StringComparison.OrdinalIgnoreCase) || value.Equals("1"))
            {
                return true;
            }
            if (value.Equals("false", StringComparison.OrdinalIgnoreCase) || value.Equals("no", StringComparison.OrdinalIgnoreCase) || value.Equals("off", StringComparison.OrdinalIgnoreCase) || value.Equals("0"))
            {
                return false;
            }
            return defaultValue;
        }

        public static bool ParseBoolean(string value, bool defaultValue)
        {
            return ParseBool(value, defaultValue);
        }

        public static bool ToBoolean(string value, bool defaultValue)
        {
            return ParseBool(value, defaultValue);
        }

        public static bool ToBool(string value, bool defaultValue)
        {
            return ParseBool(value, defaultValue);
        }

        public static bool IsTrue(string value, bool defaultValue)
        {
            return ParseBool(value, defaultValue);
        }

        public static int ParseInt(string value, int defaultValue)
        {
            int result;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static int ParseInteger(string value, int defaultValue)
        {
            return ParseInt(value, defaultValue);
        }

        public static int ToInt(string value, int defaultValue)
        {
            return ParseInt(value, defaultValue);
        }

        public static int ToInt32(string value, int defaultValue)
        {
            return ParseInt(value, defaultValue);
        }

        /// <summary>Parses an integer and throws when the text is not one.</summary>
        public static int ParseInt(string value)
        {
            return int.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static double ParseDouble(string value, double defaultValue)
        {
            double result;
            if (value != null && double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static double ToDouble(string value, double defaultValue, CultureInfo culture)
        {
            double result;
            if (value != null && double.TryParse(value.Trim(), NumberStyles.Float, culture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static float ParseFloat(string value, float defaultValue)
        {
            float result;
            if (value != null && float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static bool IsNumeric(string value)
        {
            if (IsNullOrEmpty(value))
            {
                return false;
            }
            foreach (char c in value)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A size such as 100MB, 10KB, 1GB or a plain byte count.</summary>
        public static long ParseSize(string size)
        {
            if (IsNullOrEmpty(size))
            {
                return 0L;
            }
            string text = size.Trim().ToUpperInvariant();
            long factor = 1L;
            if (text.EndsWith("KB"))
            {
                factor = 1024L;
            }
            else if (text.EndsWith("MB"))
            {
                factor = 1024L * 1024L;
            }
            else if (text.EndsWith("GB"))
            {
                factor = 1024L * 1024L * 1024L;
            }
            if (factor != 1L)
            {
                text = text.Substring(0, text.Length - 2).Trim();
            }
            else if (text.EndsWith("B"))
            {
                text = text.Substring(0, text.Length - 1).Trim();
            }
            return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture) * factor;
        }

        private static readonly string[] CertStoreTypes = new string[] { "USER", "MACHINE", "PFXFILE", "PFXBLOB", "JKSFILE", "JKSBLOB", "PEMKEYFILE", "PEMKEYBLOB", "PUBLICKEYFILE", "PUBLICKEYBLOB", "SSHPUBLICKEYBLOB", "P7BFILE", "P7BBLOB", "SSHPUBLICKEYFILE", "PPKFILE", "PPKBLOB", "XMLFILE", "XMLBLOB", "JWKFILE", "JWKBLOB" };

        /// <summary>The code of a certificate store type, given by name (PFXFILE, PEMKEY_BLOB ...) or by number.</summary>
        public static int ParseCertStoreType(string storeType)
        {
            if (IsNullOrEmpty(storeType))
            {
                return 0;
            }
            int code;
            if (int.TryParse(storeType.Trim(), out code))
            {
                return code;
            }
            string name = storeType.Replace("_", "").Trim().ToUpperInvariant();
            if (name == "AUTO")
            {
                return 99;
            }
            int index = Array.IndexOf(CertStoreTypes, name);
            return index < 0 ? 0 : index;
        }

        // ---- wildcards ----

        /// <summary>
        /// Whether the pattern holds unescaped SQL wildcards (% or _); a null pattern matches
        /// anything and counts as one. When it does not, the unescaped pattern is written into
        /// the builder.
        /// </summary>
        public static bool HasWildcards(string pattern, TextBuilder literal)
        {
            if (literal != null)
            {
                literal.SetLength(0);
            }
            if (pattern == null)
            {
                return true;
            }
            for (int index = 0; index < pattern.Length; index++)
            {
                char c = pattern[index];
                if (c == '\\' && index + 1 < pattern.Length)
                {
                    index++;
                    if (literal != null)
                    {
                        literal.Append(pattern[index]);
                    }
                    continue;
                }
                if (c == '%' || c == '_')
                {
                    return true;
                }
                if (literal != null)
                {
                    literal.Append(c);
                }
            }
            return false;
        }

        /// <summary>Turns a LIKE pattern into the * and ? pattern of WildcardMatcher.</summary>
        public static string LikeToWildcard(string pattern)
        {
            if (pattern == null)
            {
                return null;
            }
            return pattern.Replace('%', '*').Replace('_', '?');
        }

        // ---- masking ----

        /// <summary>Replaces the values of password-like keys in a connection string with stars.</summary>
        public static string MaskConnectionString(string connectionString, bool maskAll)
        {
            if (IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }
            string[] pairs = connectionString.Split(';');
            for (int index = 0; index < pairs.Length; index++)
            {
                int equals = pairs[index].IndexOf('=');
                if (equals < 0)
                {
                    continue;
                }
                string key = pairs[index].Substring(0, equals).Trim().Replace(" ", "");
                if (maskAll || key.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0 || key.Equals("pwd", StringComparison.OrdinalIgnoreCase))
                {
                    pairs[index] = pairs[index].Substring(0, equals + 1) + "*****";
                }
            }
            return string.Join(";", pairs);
        }

        public static string MaskPropertyValue(string name, string value, string[] secretNames)
        {
            if (name == null || IsNullOrEmpty(value) || secretNames == null)
            {
                return value;
            }
            string key = name.Replace(" ", "");
            foreach (string secret in secretNames)
            {
                if (EqualsIgnoreCase(secret, key))
                {
                    return "*****";
                }
            }
            return value;
        }

        // ---- exceptions ----

        public static string GetExceptionMessage(Exception error)
        {
            if (error == null)
            {
                return "";
            }
            string message = error.Message;
            return IsNullOrEmpty(message) ? error.GetType().Name : message;
        }

        public static string GetErrorMessage(Exception error)
        {
            return GetExceptionMessage(error);
        }

        public static string GetErrorText(Exception error)
        {
            return GetExceptionMessage(error);
        }

        public static string GetMessage(Exception error)
        {
            return GetExceptionMessage(error);
        }

        public static string ExceptionToString(Exception error)
        {
            return GetExceptionMessage(error);
        }

        public static string GetStackTrace(Exception error)
        {
            return error == null ? "" : (error.StackTrace ?? "");
        }

        // ---- encodings ----

        private static Encoding GetEncoding(string name)
        {
            return IsNullOrEmpty(name) ? new UTF8Encoding(false) : Encoding.GetEncoding(NormalizeEncodingName(name));
        }

        /// <summary>The .NET name of a Java style encoding name (UTF8, ISO8859_1 ...).</summary>
        public static string NormalizeEncodingName(string encodingName)
        {
            if (encodingName == null)
            {
                return "utf-8";
            }
            string name = encodingName.Trim();
            switch (name.Replace("-", "").Replace("_", "").ToUpperInvariant())
            {
                case "UTF8":
                    return "utf-8";
                case "UTF16":
                case "UTF16LE":
                case "UNICODE":
                    return "utf-16";
                case "UTF16BE":
                    return "utf-16BE";
                case "ISO88591":
                case "LATIN1":
                    return "iso-8859-1";
                case "ASCII":
                case "USASCII":
                    return "us-ascii";
                case "SJIS":
                case "SHIFTJIS":
                    return "shift_jis";
                case "EUCJP":
                    return "euc-jp";
                default:
                    return name;
            }
        }

        public static byte[] GetBytes(string text, string encoding)
        {
            return GetEncoding(encoding).GetBytes(text ?? "");
        }

        public static byte[] GetUtf8Bytes(string text)
        {
            return GetBytes(text, "utf-8");
        }

        public static string GetString(byte[] data, string encoding)
        {
            return data == null ? null : GetEncoding(encoding).GetString(data);
        }

        public static string GetString(byte[] data, int offset, int count, string encoding)
        {
            return GetEncoding(encoding).GetString(data, offset, count);
        }

        public static string GetString(byte[] data)
        {
            return GetString(data, "utf-8");
        }

        public static string BytesToString(byte[] data)
        {
            return GetString(data, "utf-8");
        }

        public static string ToText(byte[] data)
        {
            return GetString(data, "utf-8");
        }

        /// <summary>Bytes as text, one character per byte.</summary>
        public static string GetLatin1String(byte[] data, int offset, int count)
        {
            return Encoding.GetEncoding("iso-8859-1").GetString(data, offset, count);
        }

        public static string ToBase64(byte[] data)
        {
            return Convert.ToBase64String(data ?? new byte[0]);
        }

        public static byte[] FromBase64(string text)
        {
            return Convert.FromBase64String(text ?? "");
        }

        public static string Base64Encode(string text)
        {
            return ToBase64(GetUtf8Bytes(text));
        }

        // ---- URL, XML, JSON, HTML ----

        /// <summary>Percent-encodes the UTF-8 bytes of the text (spaces as %20).</summary>
        public static string UrlEncode(string text)
        {
            return text == null ? null : Uri.EscapeDataString(text);
        }

        public static string ToUrlStringUTF8(string text)
        {
            return UrlEncode(text);
        }

        /// <summary>Encodes the text for a URL; with upper, percent escapes use upper-case hex digits.</summary>
        public static string PercentEncode(string text, bool upper)
        {
            if (text == null)
            {
                return null;
            }
            string encoded = Uri.EscapeDataString(text);
            return upper ? encoded : Regex.Replace(encoded, "%[0-9A-F]{2}", m => m.Value.ToLowerInvariant());
        }

        public static string UrlDecode(string text)
        {
            return text == null ? null : Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        public static string XmlEncode(string text)
        {
            if (text == null)
            {
                return null;
            }
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '&':
                        builder.Append("&amp;");
                        break;
                    case '<':
                        builder.Append("&lt;");
                        break;
                    case '>':
                        builder.Append("&gt;");
                        break;
                    case '"':
                        builder.Append("&quot;");
                        break;
                    case '\'':
                        builder.Append("&apos;");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>With encodeAll false only the markup characters &amp;, &lt; and &gt; are encoded.</summary>
        public static string XmlEncode(string text, bool encodeAll)
        {
            if (encodeAll || text == null)
            {
                return XmlEncode(text);
            }
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        public static string XmlDecode(string text)
        {
            return text == null ? null : System.Net.WebUtility.HtmlDecode(text);
        }

        public static string Unescape(string text)
        {
            return XmlDecode(text);
        }

        public static string HtmlEncode(string text)
        {
            return text == null ? null : System.Net.WebUtility.HtmlEncode(text);
        }

        /// <summary>The text as a quoted JSON string.</summary>
        public static string QuoteJson(string text)
        {
            if (text == null)
            {
                return "null";
            }
            StringBuilder builder = new StringBuilder(text.Length + 2);
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\b':
                        builder.Append("\\b");
                        break;
                    case '\f':
                        builder.Append("\\f");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>Resolves the backslash escapes of a JSON string body.</summary>
        public static string UnescapeJson(string text)
        {
            if (text == null || text.IndexOf('\\') < 0)
            {
                return text;
            }
            StringBuilder builder = new StringBuilder(text.Length);
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                if (c != '\\' || index + 1 >= text.Length)
                {
                    builder.Append(c);
                    continue;
                }
                char next = text[++index];
                switch (next)
                {
                    case 'b':
                        builder.Append('\b');
                        break;
                    case 'f':
                        builder.Append('\f');
                        break;
                    case 'n':
                        builder.Append('\n');
                        break;
                    case 'r':
                        builder.Append('\r');
                        break;
                    case 't':
                        builder.Append('\t');
                        break;
                    case 'u':
                        if (index + 4 < text.Length)
                        {
                            builder.Append((char)Convert.ToInt32(text.Substring(index + 1, 4), 16));
                            index += 4;
                        }
                        else
                        {
                            builder.Append(next);
                        }
                        break;
                    default:
                        builder.Append(next);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>A JSON token as plain text: quotes are removed and, with unescape, escapes resolved.</summary>
        public static string UnquoteToken(string token, bool unescape)
        {
            if (token == null)
            {
                return null;
            }
            if (token.Length >= 2 && token[0] == '"' && token[token.Length - 1] == '"')
            {
                token = token.Substring(1, token.Length - 2);
                return unescape ? UnescapeJson(token) : token;
            }
            return token;
        }

        public static string FormatValue(string token, bool unescape)
        {
            return UnquoteToken(token, unescape);
        }

        // ---- random values ----

        /// <summary>A random nonce of 32 hexadecimal digits.</summary>
        public static string NewNonce()
        {
            byte[] data = new byte[16];
            lock (random)
            {
                random.NextBytes(data);
            }
            StringBuilder builder = new StringBuilder(32);
            foreach (byte b in data)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>Whether the status of an error answer is kept as it came; no setting turns this on.</summary>
        public static bool KeepErrorStatus()
        {
            return false;
        }

        // ---- paths and files ----

        public static string CombinePath(string directory, string path)
        {
            if (IsNullOrEmpty(directory))
            {
                return path;
            }
            if (IsNullOrEmpty(path))
            {
                return directory;
            }
            return Path.Combine(directory, path);
        }

        /// <summary>The folder of a schema below the location; a rooted schema path stands alone.</summary>
        public static string CombineSchemaPath(string location, string schema, bool create)
        {
            string path = CombinePath(location, schema);
            if (create && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>Joins a relative path to the base folder; with mustExist a missing folder gives null.</summary>
        public static string ResolvePath(string basePath, string path, bool mustExist)
        {
            string result = IsAbsolutePath(path) ? path : CombinePath(basePath, path);
            if (mustExist && !Directory.Exists(result))
            {
                return null;
            }
            return result;
        }

        public static bool IsAbsolutePath(string path)
        {
            return !IsNullOrEmpty(path) && Path.IsPathRooted(path);
        }

        public static string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        public static string GetParentDirectory(string path)
        {
            return IsNullOrEmpty(path) ? path : Path.GetDirectoryName(path);
        }

        /// <summary>A file:// URI as a local path; other text is returned as given.</summary>
        public static string FromFileUri(string location)
        {
            if (location != null && location.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    return new Uri(location).LocalPath;
                }
                catch (UriFormatException)
                {
                    return location.Substring("file:".Length).TrimStart('/');
                }
            }
            return location;
        }

        /// <summary>Expands environment variables such as %APPDATA% in a path.</summary>
        public static string ExpandEnvironmentVariables(string path)
        {
            return path == null ? null : Environment.ExpandEnvironmentVariables(path);
        }

        /// <summary>The host of a URL, lower case.</summary>
        public static string GetHost(string url)
        {
            return new Uri(url).Host.ToLowerInvariant();
        }

        public static bool FileExists(string path)
        {
            return !IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool DirectoryExists(string path)
        {
            return !IsNullOrEmpty(path) && Directory.Exists(path);
        }

        public static bool IsDirectory(string path)
        {
            return DirectoryExists(path);
        }

        public static bool Exists(string path)
        {
            return FileExists(path) || DirectoryExists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static string[] GetFiles(string directory, string pattern)
        {
            return Directory.Exists(directory) ? Directory.GetFiles(directory, pattern) : new string[0];
        }

        /// <summary>Milliseconds since 1970 of the last write, 0 when the file is missing.</summary>
        public static long GetLastModified(string path)
        {
            if (!File.Exists(path))
            {
                return 0L;
            }
            return (long)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }

        public static string ReadFile(string path, string encoding)
        {
            return File.ReadAllText(path, GetEncoding(encoding));
        }

        public static void WriteToFile(string text, string path)
        {
            File.WriteAllText(path, text ?? "");
        }

        /// <summary>Writes the text to the file, appended when append is set.</summary>
        public static void WriteToFile(string text, string path, bool append)
        {
            if (append)
            {
                File.AppendAllText(path, text ?? "");
            }
            else
            {
                File.WriteAllText(path, text ?? "");
            }
        }

        /// <summary>Rolls the log over when it has reached the size limit: the old log gets a time stamp in its name.</summary>
        public static void RotateLog(string path, string maxSize)
        {
            if (IsNullOrEmpty(path) || IsNullOrEmpty(maxSize) || !File.Exists(path))
            {
                return;
            }
            long limit = ParseSize(maxSize);
            if (limit <= 0 || new FileInfo(path).Length < limit)
            {
                return;
            }
            MoveFileAside(path);
        }

        /// <summary>Moves the file aside under its name with the date and time added, so a new file can start at the path.</summary>
        public static void MoveFileAside(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            string target = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + Path.GetExtension(path));
            File.Move(path, target);
        }
    }
}
