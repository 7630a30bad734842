using System;
using System.Globalization;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// A growing text for the protocol components. Bytes are appended and read back one
    /// character per byte, so the buffer can also collect binary data; a single byte value is
    /// appended as its number.
    /// </summary>
    internal sealed class TextBuffer2
    {
        private readonly StringBuilder text;

        public TextBuffer2()
        {
            this.text = new StringBuilder();
        }

        public TextBuffer2(int capacity)
        {
            this.text = new StringBuilder(capacity);
        }

        public TextBuffer2(string value)
        {
            this.text = new StringBuilder(value ?? "");
        }

        public int Length
        {
            get { return this.text.Length; }
        }

        public char this[int index]
        {
            get { return this.text[index]; }
            set { this.text[index] = value; }
        }

        public TextBuffer2 Append(string value)
        {
            this.text.Append(value);
            return this;
        }

        public TextBuffer2 Append(char value)
        {
            this.text.Append(value);
            return this;
        }

        public TextBuffer2 Append(byte[] value)
        {
            if (value != null)
            {
                foreach (byte b in value)
                {
                    this.text.Append((char)b);
                }
            }
            return this;
        }

        public TextBuffer2 Append(object value)
        {
            if (value is byte[])
            {
                return Append((byte[])value);
            }
            this.text.Append(value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
            return this;
        }

        /// <summary>Appends count characters of the array from offset.</summary>
        public TextBuffer2 Append(char[] chars, int offset, int count)
        {
            this.text.Append(chars, offset, count);
            return this;
        }

        public void SetLength(int length)
        {
            this.text.Length = length;
        }

        public string Get()
        {
            return ToString();
        }

        public string GetText()
        {
            return ToString();
        }

        public string ToText()
        {
            return ToString();
        }

        /// <summary>The characters as bytes, one byte per character.</summary>
        public byte[] GetBytes()
        {
            byte[] data = new byte[this.text.Length];
            for (int index = 0; index < data.Length; index++)
            {
                data[index] = (byte)this.text[index];
            }
            return data;
        }

        public override string ToString()
        {
            return this.text.ToString();
        }
    }
}
