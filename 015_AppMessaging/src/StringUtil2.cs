using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// Text, byte and number helpers of the protocol components. Text that carries raw bytes uses
    /// one character per byte (ISO-8859-1). The formats taken by the codec methods are 1 Base64,
    /// 3 URL encoding, 6 MD5, 7 SHA-1, 8 hexadecimal, 14 Base64 URL-safe and 15 SHA-256.
    /// </summary>
    internal class StringUtil2
    {
        /// <summary>The charset every mode knows.</summary>
        public static readonly string UsAscii = "US-ASCII";

        /// <summary>The Japanese charset known in the Japanese mode.</summary>
        public static readonly string Iso2022Jp = "ISO-2022-JP";

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        // ---- codec ----

        private static byte[] Codec(int format, byte[] data, int offset, int count, bool encode, bool lowercase)
        {
            byte[] input = new byte[count];
            Array.Copy(data, offset, input, 0, count);
            switch (format)
            {
                case 1:
                    return encode ? Latin1.GetBytes(Convert.ToBase64String(input)) : Base64Decode(Latin1.GetString(input));
                case 14:
                    if (encode)
                    {
                        return Latin1.GetBytes(Convert.ToBase64String(input).TrimEnd('=').Replace('+', '-').Replace('/', '_'));
                    }
                    return Base64Decode(Latin1.GetString(input).Replace('-', '+').Replace('_', '/'));
                case 3:
                    return encode ? UrlEncodeBytes(input) : UrlDecodeBytes(input);
                case 8:
                    return encode ? Latin1.GetBytes(HexText(input, 0, input.Length, lowercase)) : HexDecode(Latin1.GetString(input));
                case 6:
                    return Digest(MD5.Create(), input, encode);
                case 7:
                    return Digest(SHA1.Create(), input, encode);
                case 15:
                    return Digest(SHA256.Create(), input, encode);
                default:
                    throw new ArgumentException("Unsupported encoding format: " + format + ".");
            }
        }

        private static byte[] Digest(HashAlgorithm algorithm, byte[] input, bool encode)
        {
            if (!encode)
            {
                throw new ArgumentException("A hash cannot be decoded.");
            }
            using (algorithm)
            {
                return algorithm.ComputeHash(input);
            }
        }

        public static byte[] Encode(int format, byte[] data, bool lowercase)
        {
            return Codec(format, data, 0, data.Length, true, lowercase);
        }

        private static byte[] Base64Decode(string text)
        {
            StringBuilder clean = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    clean.Append(c);
                }
            }
            while (clean.Length % 4 != 0)
            {
                clean.Append('=');
            }
            return Convert.FromBase64String(clean.ToString());
        }

        private static byte[] UrlEncodeBytes(byte[] input)
        {
            StringBuilder text = new StringBuilder();
            foreach (byte b in input)
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                {
                    text.Append(c);
                }
                else
                {
                    text.Append('%').Append(b.ToString("X2"));
                }
            }
            return Latin1.GetBytes(text.ToString());
        }

        private static byte[] UrlDecodeBytes(byte[] input)
        {
            MemoryStream output = new MemoryStream();
            for (int index = 0; index < input.Length; index++)
            {
                byte b = input[index];
                if (b == '%' && index + 2 < input.Length)
                {
                    output.WriteByte(Convert.ToByte(Latin1.GetString(input, index + 1, 2), 16));
                    index += 2;
                }
                else
                {
                    output.WriteByte(b == '+' ? (byte)' ' : b);
                }
            }
            return output.ToArray();
        }

        private static string HexText(byte[] data, int offset, int count, bool lowercase)
        {
            StringBuilder text = new StringBuilder(count * 2);
            string format = lowercase ? "x2" : "X2";
            for (int index = offset; index < offset + count; index++)
            {
                text.Append(data[index].ToString(format));
            }
            return text.ToString();
        }

        private static byte[] HexDecode(string text)
        {
            text = text.Replace(" ", "").Replace(":", "");
            byte[] data = new byte[text.Length / 2];
            for (int index = 0; index < data.Length; index++)
            {
                data[index] = Convert.ToByte(text.Substring(index * 2, 2), 16);
            }
            return data;
        }

        /// <summary>The bytes of a text: one byte per character when it fits, UTF-8 otherwise.</summary>
        private static byte[] TextBytes(string text)
        {
            text = text ?? "";
            foreach (char c in text)
            {
                if (c > 0xFF)
                {
                    return Utf8.GetBytes(text);
                }
            }
            return Latin1.GetBytes(text);
        }

        public static byte[] Encode(int format, byte[] data, int offset, int count)
        {
            return Codec(format, data, offset, count, true, false);
        }

        public static byte[] Encode(int format, byte[] data, int offset, int count, bool lowercase)
        {
            return Codec(format, data, offset, count, true, lowercase);
        }

        public static byte[] Encode(int format, byte[] data)
        {
            return Encode(format, data, false);
        }

        public static string Encode(int format, string text)
        {
            return Latin1.GetString(Encode(format, TextBytes(text), false));
        }

        public static byte[] Decode(int format, byte[] data)
        {
            return Codec(format, data, 0, data.Length, false, false);
        }

        /// <summary>Decodes the text; the result carries the decoded bytes one per character.</summary>
        public static string Decode(int format, string text)
        {
            return Latin1.GetString(Decode(format, TextBytes(text)));
        }

        public static byte[] HexEncode(byte[] data, bool lowercase)
        {
            return Encode(8, data, lowercase);
        }

        public static byte[] EncodeBase64(byte[] data)
        {
            return Encode(1, data, false);
        }

        public static byte[] DecodeBase64(byte[] data)
        {
            return Decode(1, data);
        }

        /// <summary>Base64 of the bytes; with lineBreaks a line break after every 76 characters.</summary>
        public static byte[] EncodeBase64(byte[] data, bool lineBreaks)
        {
            return Latin1.GetBytes(Convert.ToBase64String(data, lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
        }

        public static byte[] EncodeBase64Lines(byte[] data)
        {
            return EncodeBase64(data, true);
        }

        public static byte[] EncodeBase64(byte[] data, int offset, int count, bool lineBreaks)
        {
            return Latin1.GetBytes(Convert.ToBase64String(data, offset, count, lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
        }

        /// <summary>Base64 of the range, broken into lines of lineLength characters when lineBreaks is set.</summary>
        public static byte[] EncodeBase64(byte[] data, int offset, int count, bool lineBreaks, int lineLength)
        {
            return Latin1.GetBytes(Wrap(Convert.ToBase64String(data, offset, count), lineBreaks ? lineLength : 0));
        }

        private static string Wrap(string text, int lineLength)
        {
            if (lineLength <= 0 || text.Length <= lineLength)
            {
                return text;
            }
            StringBuilder wrapped = new StringBuilder();
            for (int index = 0; index < text.Length; index += lineLength)
            {
                if (index > 0)
                {
                    wrapped.Append("\r\n");
                }
                wrapped.Append(text, index, Math.Min(lineLength, text.Length - index));
            }
            return wrapped.ToString();
        }

        public static string ToBase64(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static byte[] DecodeBase64(string text)
        {
            return Base64Decode(text ?? "");
        }

        // ---- PEM and SSH key text ----

        /// <summary>The bytes as a PEM block with the label, for example "RSA PRIVATE KEY".</summary>
        public static byte[] ToPem(byte[] data, string label)
        {
            return Latin1.GetBytes("-----BEGIN " + label + "-----\r\n" + Wrap(Convert.ToBase64String(data), 64) + "\r\n-----END " + label + "-----\r\n");
        }

        /// <summary>The content of the PEM block with the label; data without that block is returned as it is.</summary>
        public static byte[] FromPem(byte[] data, string label)
        {
            string text = Latin1.GetString(data);
            string begin = "-----BEGIN " + label + "-----";
            string end = "-----END " + label + "-----";
            int start = text.IndexOf(begin, StringComparison.Ordinal);
            if (start < 0)
            {
                return data;
            }
            start += begin.Length;
            int stop = text.IndexOf(end, start, StringComparison.Ordinal);
            if (stop < 0)
            {
                return data;
            }
            return Base64Decode(text.Substring(start, stop - start));
        }

        /// <summary>A public key in the SSH2 key file format (RFC 4716) with the comment as header.</summary>
        public static byte[] ToSsh2Key(byte[] data, string label, int dashCount, int lineLength, string comment)
        {
            string dashes = new string('-', dashCount);
            StringBuilder text = new StringBuilder();
            text.Append(dashes).Append(" BEGIN ").Append(label).Append(' ').Append(dashes).Append("\r\n");
            if (!string.IsNullOrEmpty(comment))
            {
                text.Append("Comment: \"").Append(comment).Append("\"\r\n");
            }
            text.Append(Wrap(Convert.ToBase64String(data), lineLength)).Append("\r\n");
            text.Append(dashes).Append(" END ").Append(label).Append(' ').Append(dashes).Append("\r\n");
            return Latin1.GetBytes(text.ToString());
        }

        /// <summary>Whether the data holds bytes that are not printable text.</summary>
        public static bool IsBinary(byte[] data)
        {
            foreach (byte b in data)
            {
                if ((b < 0x20 && b != '\r' && b != '\n' && b != '\t') || b > 0x7E)
                {
                    return true;
                }
            }
            return false;
        }

        public static Encoding GetDefaultEncoding()
        {
            return Encoding.Default;
        }

        private static Encoding GetEncoding(string charset)
        {
            return string.IsNullOrEmpty(charset) ? Utf8 : Encoding.GetEncoding(NormalizeEncodingName(charset));
        }

        /// <summary>The .NET name of a charset name.</summary>
        public static string NormalizeEncodingName(string charset)
        {
            return StringUtil.NormalizeEncodingName(charset);
        }

        public static byte[] GetLatin1Bytes(string text)
        {
            return Latin1.GetBytes(text ?? "");
        }

        public static byte[] GetAsciiBytes(string text)
        {
            return Encoding.ASCII.GetBytes(text ?? "");
        }

        public static byte[] GetUtf8Bytes(string text)
        {
            return Utf8.GetBytes(text ?? "");
        }

        public static byte[] GetBytes(string text, string charset)
        {
            return GetEncoding(charset).GetBytes(text ?? "");
        }

        public static string ToLatin1String(byte[] data)
        {
            return data == null ? null : Latin1.GetString(data);
        }

        public static string ToLatin1String(byte[] data, int offset, int count)
        {
            return Latin1.GetString(data, offset, count);
        }

        public static string ToLatin1String(byte[] data, int count)
        {
            return ToLatin1String(data, 0, count);
        }

        public static string DecodeUtf8(byte[] data)
        {
            return data == null ? null : Utf8.GetString(data);
        }

        public static string DecodeUtf8Range(byte[] data, int offset, int count)
        {
            return Utf8.GetString(data, offset, count);
        }

        public static string GetString(byte[] data, string charset)
        {
            return GetEncoding(charset).GetString(data);
        }

        public static string GetString(byte[] data, int offset, int count, string charset)
        {
            return GetEncoding(charset).GetString(data, offset, count);
        }

        /// <summary>A GUID in its 36 character form.</summary>
        public static string ToGuidString(byte[] data)
        {
            return new Guid(data).ToString();
        }

        public static byte[] ToGuidBytes(string text)
        {
            return new Guid(text).ToByteArray();
        }

        // ---- byte arrays ----

        public static byte[] CloneBytes(byte[] data)
        {
            return data == null ? null : (byte[])data.Clone();
        }

        /// <summary>count bytes from offset.</summary>
        public static byte[] CopyRange(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>The bytes from start up to end (excluded).</summary>
        public static byte[] CopyOfRange(byte[] data, int start, int end)
        {
            return CopyRange(data, start, end - start);
        }

        public static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] result = new byte[first.Length + second.Length];
            Array.Copy(first, 0, result, 0, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }

        public static bool BytesEqual(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int index = 0; index < first.Length; index++)
            {
                if (first[index] != second[index])
                {
                    return false;
                }
            }
            return true;
        }

        // ---- numbers in bytes ----

        public static long ReadBigEndian(byte[] data, int offset, int count)
        {
            long value = 0;
            for (int index = 0; index < count; index++)
            {
                value = (value << 8) | data[offset + index];
            }
            return value;
        }

        public static int GetInt(byte[] data, int offset, int count)
        {
            return (int)ReadBigEndian(data, offset, count);
        }

        public static long ReadBigEndian(byte[] data)
        {
            return ReadBigEndian(data, 0, Math.Min(4, data.Length));
        }

        /// <summary>An unsigned little-endian number.</summary>
        public static long ReadLittleEndian(byte[] data, int offset, int count)
        {
            long value = 0;
            for (int index = count - 1; index >= 0; index--)
            {
                value = (value << 8) | data[offset + index];
            }
            return value;
        }

        public static void WriteBigEndian(long value, byte[] data, int offset, int count)
        {
            for (int index = count - 1; index >= 0; index--)
            {
                data[offset + index] = (byte)value;
                value >>= 8;
            }
        }

        /// <summary>Writes the value little-endian.</summary>
        public static void WriteLittleEndian(long value, byte[] data, int offset, int count)
        {
            for (int index = 0; index < count; index++)
            {
                data[offset + index] = (byte)value;
                value >>= 8;
            }
        }

        public static byte[] ToBigEndian(long value, int count)
        {
            byte[] data = new byte[count];
            WriteBigEndian(value, data, 0, count);
            return data;
        }

        public static byte[] ToBigEndian(int value)
        {
            return ToBigEndian(value, 4);
        }

        public static byte[] ToLittleEndian(int value, int count)
        {
            byte[] data = new byte[count];
            WriteLittleEndian(value, data, 0, count);
            return data;
        }

        // ---- numbers as text ----

        /// <summary>The value in hexadecimal with two digits for each of the count bytes.</summary>
        public static string ToHex(long value, int count, bool lowercase)
        {
            string text = value.ToString(lowercase ? "x" : "X").PadLeft(count * 2, '0');
            return text.Substring(text.Length - count * 2);
        }

        public static string ToHex(int value, int count)
        {
            return ToHex(value & 0xFFFFFFFFL, count, false);
        }

        public static string ToHex(byte value)
        {
            return value.ToString("X");
        }

        public static string ToHexString(int value)
        {
            return "0x" + value.ToString("X8");
        }

        public static string ToHex(int value)
        {
            return value.ToString("x");
        }

        public static long ParseHex(string text)
        {
            return long.Parse(text.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public static byte[] FromHex(string text)
        {
            return HexDecode(text ?? "");
        }

        public static string BytesToHex(byte[] data)
        {
            return HexText(data, 0, data.Length, false);
        }

        public static int ParseInt(string text)
        {
            return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static string FormatUInt(int value)
        {
            return ((uint)value).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>An IPv6 address from count bytes at offset, the missing bytes taken as zero.</summary>
        public static string GetIPv6(byte[] data, int offset, int count)
        {
            byte[] address = new byte[16];
            Array.Copy(data, offset, address, 16 - count, count);
            return new System.Net.IPAddress(address).ToString();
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

        public static string Normalize(string text)
        {
            return text == null ? "" : text.Trim();
        }

        /// <summary>A new unique identifier.</summary>
        public static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>The text with line breaks removed, so it stays on one header line.</summary>
        public static string Sanitize(string text)
        {
            return text == null ? null : text.Replace("\r", "").Replace("\n", "");
        }

        /// <summary>Header lines ending in CRLF, with no empty lines between them.</summary>
        public static string NormalizeHeaders(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            StringBuilder result = new StringBuilder();
            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Length > 0)
                {
                    result.Append(line).Append("\r\n");
                }
            }
            return result.ToString();
        }

        public static bool EqualsIgnoreCase(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        public static int Compare(string first, string second)
        {
            return string.CompareOrdinal(first, second);
        }

        public static string CombinePath(string first, string second)
        {
            return StringUtil.CombinePath(first, second);
        }

        public static string Substring(string text, int start, int end)
        {
            return text.Substring(start, end - start);
        }

        public static string Substring(string text, int start)
        {
            return text.Substring(start);
        }

        public static string Join(string[] values, string separator)
        {
            return string.Join(separator, values);
        }

        /// <summary>Splits at any of the separator characters; trim trims the parts and removeEmpty drops empty ones.</summary>
        public static string[] Split(string text, string separators, bool trim, bool removeEmpty)
        {
            if (text == null)
            {
                return new string[0];
            }
            List<string> parts = new List<string>();
            foreach (string part in text.Split(separators.ToCharArray()))
            {
                string value = trim ? part.Trim() : part;
                if (removeEmpty && value.Length == 0)
                {
                    continue;
                }
                parts.Add(value);
            }
            return parts.ToArray();
        }

        public static string[] Split(string text, string separators, bool trim)
        {
            return Split(text, separators, trim, true);
        }

        public static string[] Split(string text, string separators)
        {
            return Split(text, separators, false, false);
        }

        public static string[] SplitNonEmpty(string text, string separators)
        {
            return Split(text, separators, false, true);
        }
    }
}
