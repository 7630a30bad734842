using System;
using System.Text;

namespace DataAccess;

/// <summary>
/// Mutable text wrapper over a StringBuilder; every member edits or reads the same underlying
/// builder.
/// </summary>
internal sealed class TextBuffer
{
    private StringBuilder buffer;

    public int GetLength()
    {
        int num;
        checked
        {
            num = buffer.Length;
            return num;
        }
    }

    public void SetLength(int value)
    {
        checked
        {
            buffer.Length = value;
        }
    }

    public char this[int index]
    {
        get
        {
            return buffer[index];
        }
    }

    internal TextBuffer(string init)
        : this()
    {
        Append(init);
    }

    internal TextBuffer()
    {
        StringBuilder stringBuilder;
        stringBuilder = (buffer = new StringBuilder());
    }

    internal TextBuffer(int capacity)
    {
        StringBuilder stringBuilder;
        stringBuilder = (buffer = new StringBuilder(capacity));
    }

    internal void Truncate(int length)
    {
        SetLength(length);
    }

    public TextBuffer Append(byte value)
    {
        buffer.Append(value);
        return this;
    }

    /// <summary>
    /// Appends the object's ToString form, so a null argument throws rather than appending nothing.
    /// </summary>
    public TextBuffer Append(object value)
    {
        object obj = Append(value.ToString());
        return (TextBuffer)((obj is TextBuffer) ? obj : null);
    }

    public TextBuffer Append(TextBuffer sb)
    {
        object obj = Append(sb.ToText());
        return (TextBuffer)((obj is TextBuffer) ? obj : null);
    }

    public TextBuffer Append(byte[] bytes)
    {
        object obj = Append(bytes, 0, bytes.Length);
        return (TextBuffer)((obj is TextBuffer) ? obj : null);
    }

    /// <summary>
    /// Bytes are decoded with the encoding StringDecoder.GetHeaderSeparator returns, not with the
    /// name-based encodings of TextCodec2.
    /// </summary>
    public TextBuffer Append(byte[] bytes, int index, int length)
    {
        checked
        {
            StringBuilder stringBuilder = buffer;
            Encoding encoding = StringDecoder.GetHeaderSeparator();
            stringBuilder.Append(encoding.GetString(bytes, index, length));
            return this;
        }
    }

    public TextBuffer Append(string value)
    {
        buffer.Append(value);
        return this;
    }

    public TextBuffer Append(char value)
    {
        buffer.Append(value);
        return this;
    }

    public TextBuffer Append(char[] value, int start, int length)
    {
        buffer.Append(value, start, length);
        return this;
    }

    /// <summary>
    /// Takes an end index, not a count: Remove(2, 5) deletes the three characters at positions 2, 3
    /// and 4.
    /// </summary>
    public TextBuffer Remove(int start, int end)
    {
        checked
        {
            buffer.Remove(start, end - start);
            return this;
        }
    }

    public char GetCharAt(int index)
    {
        return buffer[index];
    }

    public void SetCharAt(int index, char ch)
    {
        buffer[index] = ch;
    }

    public byte[] ToBytes()
    {
        return StringDecoder.GetBytes(ToText());
    }

    public string ToText()
    {
        return buffer.ToString();
    }

    public string Substring(int index, int length)
    {
        return buffer.ToString(index, length);
    }

    /// <summary>
    /// Copies the whole buffer to a string on every call, so repeated searches on large text cost a
    /// full copy each time.
    /// </summary>
    public int Search(string value)
    {
        int num;
        checked
        {
            num = buffer.ToString().IndexOf(value);
            return num;
        }
    }

    public int SearchFrom(string value, int startIndex)
    {
        checked
        {
            int num = buffer.ToString().IndexOf(value, startIndex);
            return num;
        }
    }

    /// <summary>
    /// Invalid or empty ranges are ignored and the buffer is left unchanged; Replace(3, 3, "x")
    /// inserts nothing.
    /// </summary>
    public TextBuffer Replace(int start, int end, string value)
    {
        checked
        {
            if (start < 0 || start >= end || end > buffer.Length)
            {
                return this;
            }

            // The removal happens before the insert so that start still points at the gap when the
            // new text goes in.
            buffer.Remove(start, end - start);
            buffer.Insert(start, value);
            return this;
        }
    }

    /// <summary>
    /// A null value inserts a fixed substitute string instead of throwing.
    /// </summary>
    public TextBuffer InsertAt(int index, string value)
    {
        checked
        {
            if (value != null)
            {
                buffer.Insert(index, value);
                return this;
            }

            buffer.Insert(index, ResponseParser.DecodeStringFromTable(7, 851952767, 'I'));
            return this;
        }
    }

    public TextBuffer InsertChars(int index, params char[] chars)
    {
        buffer.Insert(index, chars);
        return this;
    }
}
