using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// The java.lang.String operations that C# strings lack, with Java's index conventions.
    /// </summary>
    public static class Converter
    {
        public static bool GetEqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The text from beginIndex to the end, as String.substring(int).
        /// </summary>
        public static string GetSubstring(string text, int beginIndex)
        {
            return text.Substring(beginIndex);
        }

        /// <summary>
        /// The text from beginIndex up to, not including, endIndex, as String.substring(int, int).
        /// </summary>
        public static string GetSubstring(string text, int beginIndex, int endIndex)
        {
            return text.Substring(beginIndex, endIndex - beginIndex);
        }

        public static string GetSubstring(ByteBuffer text, int beginIndex)
        {
            return GetSubstring(text.ToString(), beginIndex);
        }

        public static string GetSubstring(ByteBuffer text, int beginIndex, int endIndex)
        {
            return GetSubstring(text.ToString(), beginIndex, endIndex);
        }

        /// <summary>
        /// Splits around matches of the regular expression and drops trailing empty strings, as
        /// String.split(String).
        /// </summary>
        public static string[] Split(string text, string regex)
        {
            string[] parts = Regex.Split(text, regex);
            int count = parts.Length;
            while (count > 0 && parts[count - 1].Length == 0)
            {
                count--;
            }
            if (count == parts.Length)
            {
                return parts;
            }
            string[] result = new string[count];
            Array.Copy(parts, result, count);
            return result;
        }

        /// <summary>
        /// The bytes of the text in the platform's default encoding, as String.getBytes().
        /// </summary>
        public static byte[] GetBytes(string text)
        {
            return Encoding.Default.GetBytes(text);
        }

        /// <summary>
        /// The platform's default encoding.
        /// </summary>
        public static Encoding DefaultEncoding()
        {
            return Encoding.Default;
        }

        /// <summary>
        /// Text from bytes in the platform's default encoding, as new String(byte[]).
        /// </summary>
        public static string ToDefaultString(byte[] bytes)
        {
            return Encoding.Default.GetString(bytes);
        }
    }
}
