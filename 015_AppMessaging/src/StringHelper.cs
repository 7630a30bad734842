using System;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// Comparisons and substrings. Ranges are given as start and end index (end excluded).
    /// </summary>
    internal static class StringHelper
    {
        public static bool EqualsIgnoreCase(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        public static bool StartsWith(string text, string prefix)
        {
            return text != null && prefix != null && text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static string Substring(string text, int start)
        {
            return text.Substring(start);
        }

        public static string Substring(string text, int start, int end)
        {
            return text.Substring(start, end - start);
        }

        public static string Substring(TextBuilder text, int start)
        {
            return text.Substring(start, text.Length);
        }

        public static string Substring(TextBuilder text, int start, int end)
        {
            return text.Substring(start, end);
        }

        public static string[] Split(string text, string separator)
        {
            return text.Split(new string[] { separator }, StringSplitOptions.None);
        }

        /// <summary>The UTF-8 bytes of the text.</summary>
        public static byte[] GetUtf8Bytes(string text)
        {
            return new UTF8Encoding(false).GetBytes(text ?? "");
        }
    }
}
