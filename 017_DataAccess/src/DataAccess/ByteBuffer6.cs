using System;
using System.Text;
using System.Text.RegularExpressions;

namespace DataAccess
{
    /// <summary>
    /// A growable byte buffer that is also read and written as text (UTF-8). The content is the
    /// first count bytes of data; getters return copies.
    /// </summary>
    public sealed class ByteBuffer6
    {
        private byte[] data = new byte[256];
        private int count;
        private readonly Encoding encoding = Encoding.UTF8;

        #region length and content

        public int GetLength()
        {
            return count;
        }

        public byte[] GetBytes()
        {
            return CopyFrom(0);
        }

        public byte[] GetBytesFrom(int index)
        {
            return CopyFrom(index);
        }

        public byte GetByte(int index)
        {
            return ByteAt(index);
        }

        public void SetByte(int index, byte value)
        {
            if (index < 0 || index >= count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            data[index] = value;
        }

        public char CharAt(int index)
        {
            return (char)ByteAt(index);
        }

        public string GetText()
        {
            return encoding.GetString(data, 0, count);
        }

        public override string ToString()
        {
            return GetText();
        }

        public string Substring(int index)
        {
            return GetText().Substring(index);
        }

        public int ToInt32()
        {
            return int.Parse(GetText());
        }

        #endregion

        #region clearing and setting

        public void Clear()
        {
            count = 0;
        }

        public void SetBytes(byte[] bytes)
        {
            Set(bytes, bytes.Length);
        }

        public void SetBytes(byte[] bytes, int length)
        {
            Set(bytes, length);
        }

        /// <summary>
        /// Makes this buffer a copy of the other.
        /// </summary>
        public void Assign(ByteBuffer6 other)
        {
            Set(other.data, other.count);
        }

        public void SetText(string text)
        {
            count = 0;
            AppendText(text);
        }

        /// <summary>
        /// Sets the text and keeps at most its first length bytes.
        /// </summary>
        public void SetText(string text, int length)
        {
            count = 0;
            AppendText(text, length);
        }

        #endregion

        #region appending

        public ByteBuffer6 Append(byte[] bytes, int length)
        {
            return Add(bytes, 0, length);
        }

        public ByteBuffer6 AppendBytes(byte[] bytes)
        {
            return Add(bytes, 0, bytes.Length);
        }

        public void CopyFrom(byte[] bytes, int length)
        {
            Add(bytes, 0, length);
        }

        public ByteBuffer6 AppendBuffer(ByteBuffer6 other)
        {
            return Add(other.data, 0, other.count);
        }

        public ByteBuffer6 AppendByte(byte value)
        {
            Ensure(1);
            data[count++] = value;
            return this;
        }

        /// <summary>
        /// Appends the two bytes of value, high byte first.
        /// </summary>
        public ByteBuffer6 AppendInt16(short value)
        {
            AppendByte((byte)(value >> 8));
            return AppendByte((byte)value);
        }

        /// <summary>
        /// Appends the content of another buffer, or the text of any other value.
        /// </summary>
        public ByteBuffer6 Append(object value)
        {
            ByteBuffer6 other = value as ByteBuffer6;
            if (other != null)
            {
                return AppendBuffer(other);
            }
            return AppendText(Convert.ToString(value));
        }

        public ByteBuffer6 AppendText(string text)
        {
            byte[] bytes = encoding.GetBytes(text);
            return Add(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Appends at most the first length bytes of the text.
        /// </summary>
        public ByteBuffer6 AppendText(string text, int length)
        {
            byte[] bytes = encoding.GetBytes(text);
            return Add(bytes, 0, Math.Min(length, bytes.Length));
        }

        /// <summary>
        /// Appends at most the first length characters of the text.
        /// </summary>
        public ByteBuffer6 AppendPrefix(string text, int length)
        {
            return AppendText(text.Length > length ? text.Substring(0, Math.Max(0, length)) : text);
        }

        public ByteBuffer6 AppendChar(char value)
        {
            return AppendText(value.ToString());
        }

        public ByteBuffer6 AppendRepeated(int times, char value)
        {
            return AppendText(new string(value, Math.Max(0, times)));
        }

        /// <summary>
        /// Appends the text percent-encoded for a URL query.
        /// </summary>
        public ByteBuffer6 AppendEncoded(string text)
        {
            return AppendText(Uri.EscapeDataString(text));
        }

        public ByteBuffer6 AppendNumber(long value)
        {
            return AppendText(value.ToString());
        }

        public ByteBuffer6 AppendInt(int value)
        {
            return AppendText(value.ToString());
        }

        /// <summary>
        /// Appends a hex dump of the bytes: two hex digits per byte, sixteen bytes to a line.
        /// </summary>
        public ByteBuffer6 AppendHexDump(byte[] bytes)
        {
            StringBuilder dump = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                dump.Append(bytes[i].ToString("X2"));
                dump.Append(i % 16 == 15 || i == bytes.Length - 1 ? Environment.NewLine : " ");
            }
            return AppendText(dump.ToString());
        }

        public ByteBuffer6 AppendBase64(byte[] bytes, int length)
        {
            return AppendText(Convert.ToBase64String(bytes, 0, length));
        }

        public ByteBuffer6 AppendFormat(string format, object[] args)
        {
            return AppendText(string.Format(format, args));
        }

        public ByteBuffer6 AppendLineFormat(string format, object[] args)
        {
            return AppendText(string.Format(format, args) + Environment.NewLine);
        }

        #endregion

        #region removing

        public void Remove(int length)
        {
            RemoveFront(length);
        }

        public void Remove(long length)
        {
            RemoveFront((int)Math.Min(length, int.MaxValue));
        }

        /// <summary>
        /// Keeps only the first length bytes.
        /// </summary>
        public void SetLength(int length)
        {
            if (length < 0 || length > count)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            count = length;
        }

        /// <summary>
        /// Keeps only the length bytes starting at start.
        /// </summary>
        public void Slice(int start, int length)
        {
            Set(CopyRange(start, length), length);
        }

        public void Trim()
        {
            SetText(GetText().Trim());
        }

        public void ToLowerCase()
        {
            SetText(GetText().ToLowerInvariant());
        }

        public void TrimStart()
        {
            SetText(GetText().TrimStart());
        }

        public void TrimEnd()
        {
            SetText(GetText().TrimEnd());
        }

        /// <summary>
        /// Strips the character from both ends (a quoted value's quotes).
        /// </summary>
        public void TrimChar(char value)
        {
            SetText(GetText().Trim(value));
        }

        #endregion

        #region searching and comparing

        public bool StartsWith(string text)
        {
            return GetText().StartsWith(text, StringComparison.Ordinal);
        }

        public bool Contains(string text)
        {
            return GetText().IndexOf(text, StringComparison.Ordinal) >= 0;
        }

        public int IndexOf(string text)
        {
            return GetText().IndexOf(text, StringComparison.Ordinal);
        }

        public int IndexOf(string text, int startIndex)
        {
            return GetText().IndexOf(text, startIndex, StringComparison.Ordinal);
        }

        public int LastIndexOf(char value)
        {
            return GetText().LastIndexOf(value);
        }

        public bool EqualsText(string text)
        {
            return string.Equals(GetText(), text);
        }

        public bool Matches(string text)
        {
            return string.Equals(GetText(), text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the content is exactly the first length bytes of bytes.
        /// </summary>
        public bool ContentEquals(byte[] bytes, int length)
        {
            if (length != count || bytes.Length < length)
            {
                return false;
            }
            for (int i = 0; i < length; i++)
            {
                if (data[i] != bytes[i])
                {
                    return false;
                }
            }
            return true;
        }

        public bool ContentEquals(byte[] bytes)
        {
            return ContentEquals(bytes, bytes.Length);
        }

        /// <summary>
        /// True when the text matches the pattern, where * stands for any run of characters and ?
        /// for one character.
        /// </summary>
        public bool MatchesWildcard(string pattern)
        {
            string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(GetText(), regex, RegexOptions.Singleline);
        }

        #endregion

        #region transforming

        public void ReplaceToken(string oldValue, string newValue)
        {
            SetText(GetText().Replace(oldValue, newValue));
        }

        /// <summary>
        /// Replaces the content with the bytes its text encodes in base64.
        /// </summary>
        public void DecodeBase64()
        {
            byte[] decoded = Convert.FromBase64String(GetText());
            Set(decoded, decoded.Length);
        }

        /// <summary>
        /// Replaces the text with its percent-decoded form.
        /// </summary>
        public void UrlDecode()
        {
            SetText(Uri.UnescapeDataString(GetText()));
        }

        #endregion

        #region storage

        private void Set(byte[] bytes, int length)
        {
            byte[] source = bytes;
            if (ReferenceEquals(bytes, data))
            {
                source = CopyRange(0, length);
            }
            count = 0;
            Add(source, 0, length);
        }

        private ByteBuffer6 Add(byte[] bytes, int offset, int length)
        {
            Ensure(length);
            Buffer.BlockCopy(bytes, offset, data, count, length);
            count += length;
            return this;
        }

        private void Ensure(int extra)
        {
            if (count + extra > data.Length)
            {
                byte[] grown = new byte[Math.Max(data.Length * 2, count + extra)];
                Buffer.BlockCopy(data, 0, grown, 0, count);
                data = grown;
            }
        }

        private void RemoveFront(int length)
        {
            if (length < 0 || length > count)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            Buffer.BlockCopy(data, length, data, 0, count - length);
            count -= length;
        }

        private byte ByteAt(int index)
        {
            if (index < 0 || index >= count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return data[index];
        }

        private byte[] CopyFrom(int index)
        {
            return CopyRange(index, count - index);
        }

        private byte[] CopyRange(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > count)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            byte[] copy = new byte[length];
            Buffer.BlockCopy(data, start, copy, 0, length);
            return copy;
        }

        #endregion
    }
}
