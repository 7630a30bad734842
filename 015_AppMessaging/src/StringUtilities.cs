using System;
using System.Globalization;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// Text, byte and number helpers of the transfer and certificate components; the same
    /// conventions and codec formats as StringUtil2.
    /// </summary>
    internal class StringUtilities
    {
        /// <summary>The Japanese charset.</summary>
        public static readonly string Iso2022Jp = "ISO-2022-JP";

        // ---- codec ----

        public static byte[] EncodeBytes(int format, byte[] data)
        {
            return StringUtil2.Encode(format, data);
        }

        public static byte[] ConvertBytes(int format, byte[] data, int offset, int count, bool lowercase)
        {
            return StringUtil2.Encode(format, data, offset, count, lowercase);
        }

        public static string Encode(int format, string text)
        {
            return StringUtil2.Encode(format, text);
        }

        public static byte[] DecodeBytes(int format, byte[] data)
        {
            return StringUtil2.Decode(format, data);
        }

        public static string Decode(int format, string text)
        {
            return StringUtil2.Decode(format, text);
        }

        /// <summary>Base64 of the bytes with line breaks.</summary>
        public static byte[] EncodeBase64Lines(byte[] data)
        {
            return StringUtil2.EncodeBase64(data, true);
        }

        public static byte[] EncodeBase64(byte[] data, int offset, int count, bool lineBreaks, int lineLength)
        {
            return StringUtil2.EncodeBase64(data, offset, count, lineBreaks, lineLength);
        }

        public static string ToBase64(byte[] data)
        {
            return StringUtil2.ToBase64(data);
        }

        public static byte[] DecodeBase64(byte[] data)
        {
            return StringUtil2.DecodeBase64(data);
        }

        public static byte[] DecodeBase64(string text)
        {
            return StringUtil2.DecodeBase64(text);
        }

        public static byte[] ToPem(byte[] data, string label)
        {
            return StringUtil2.ToPem(data, label);
        }

        public static byte[] ToSsh2Key(byte[] data, string label, int dashCount, int lineLength, string comment)
        {
            return StringUtil2.ToSsh2Key(data, label, dashCount, lineLength, comment);
        }

        public static bool IsBinary(byte[] data)
        {
            return StringUtil2.IsBinary(data);
        }

        // ---- text and bytes ----

        public static byte[] ToBytes(string text)
        {
            return StringUtil2.GetLatin1Bytes(text);
        }

        public static byte[] GetAsciiBytes(string text)
        {
            return StringUtil2.GetAsciiBytes(text);
        }

        public static byte[] GetUtf8Bytes(string text)
        {
            return StringUtil2.GetUtf8Bytes(text);
        }

        public static byte[] Encode(string text, string charset)
        {
            return StringUtil2.GetBytes(text, charset);
        }

        public static byte[] EncodeString(string text, Encoding encoding)
        {
            return encoding.GetBytes(text ?? "");
        }

        public static string ToText(byte[] data)
        {
            return StringUtil2.ToLatin1String(data);
        }

        public static string GetString(byte[] data, int offset, int count)
        {
            return StringUtil2.ToLatin1String(data, offset, count);
        }

        public static string GetString(byte[] data, string charset)
        {
            return StringUtil2.GetString(data, charset);
        }

        public static byte[] CloneBytes(byte[] data)
        {
            return StringUtil2.CloneBytes(data);
        }

        public static byte[] CopyRange(byte[] data, int offset, int count)
        {
            return StringUtil2.CopyRange(data, offset, count);
        }

        public static bool AreEqual(byte[] first, byte[] second)
        {
            return StringUtil2.BytesEqual(first, second);
        }

        public static byte[] FromInt(int value, int count)
        {
            return StringUtil2.ToBigEndian(value, count);
        }

        public static byte[] ToBigEndian(long value, int count)
        {
            return StringUtil2.ToBigEndian(value, count);
        }

        /// <summary>The value little-endian in count bytes.</summary>
        public static byte[] ToLittleEndian(int value, int count)
        {
            return StringUtil2.ToLittleEndian(value, count);
        }

        public static int ToInt(byte[] data, int offset, int count)
        {
            return StringUtil2.GetInt(data, offset, count);
        }

        public static long ReadBigEndian(byte[] data)
        {
            return StringUtil2.ReadBigEndian(data);
        }

        public static long ParseLong(string text)
        {
            return long.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static long ParseHex(string text)
        {
            return StringUtil2.ParseHex(text);
        }

        public static string ToHex(long value, int count, bool lowercase)
        {
            return StringUtil2.ToHex(value, count, lowercase);
        }

        public static string ToHex(int value, int count)
        {
            return StringUtil2.ToHex(value, count);
        }

        public static string ByteToHex(byte value, int count)
        {
            return StringUtil2.ToHex(value, count);
        }

        public static string ToHex(int value)
        {
            return value.ToString("x");
        }

        public static string ToHexUpper(int value)
        {
            return value.ToString("X");
        }

        public static string ByteToHex(byte value)
        {
            return StringUtil2.ToHex(value);
        }

        /// <summary>The value in decimal, padded with zeros to at least the given number of digits.</summary>
        public static string ToPaddedDecimal(int value, int digits)
        {
            return value.ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0');
        }

        // ---- strings ----

        public static bool IsNullOrEmpty(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static string NullToEmpty(string text)
        {
            return text ?? "";
        }

        /// <summary>A new unique identifier of 32 hexadecimal digits.</summary>
        public static string NewGuidHex()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        public static bool EqualsIgnoreCase(string first, string second)
        {
            return StringUtil2.EqualsIgnoreCase(first, second);
        }

        public static string CombinePath(string first, string second)
        {
            return StringUtil.CombinePath(first, second);
        }

        public static string Slice(string text, int start, int end)
        {
            return StringUtil2.Substring(text, start, end);
        }

        public static string SliceFrom(string text, int start)
        {
            return StringUtil2.Substring(text, start);
        }

        public static string Join(string[] values, string separator)
        {
            return string.Join(separator, values);
        }

        public static string[] Split(string text, string separators, bool trim, bool removeEmpty)
        {
            return StringUtil2.Split(text, separators, trim, removeEmpty);
        }

        public static string[] Split(string text, string separators, bool trim)
        {
            return StringUtil2.Split(text, separators, trim, true);
        }

        public static string[] Split(string text, string separators)
        {
            return StringUtil2.Split(text, separators, false, false);
        }

        public static string[] Tokenize(string text, string separator)
        {
            return StringUtil.Split(text, false, separator, true);
        }
    }
}
